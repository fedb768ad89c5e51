/*
 * Answers worker-facing work-order API calls, each taking the signed-in worker and the HTTP
 * context and writing a JSON response. The paged lists read pageSize and pageNum from the request
 * and default to 10 and 1. The lookup actions fetch code lists from sys_codeService by a fixed
 * code type. The pending-apply detail action fails early when no order ID is supplied. Every other
 * path serializes its result with JsonAllStringConvert and ends with APIUtility.AjaxSuccess.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        protected void GetCompleteWork(SecureWorker user, HttpContext context)
        {
            int pageSize = 10;
            int pageNum = 1;
            // A CheckNum result of 0 keeps the default, so pageSize=25 gives 25 while a result of
            // 0 leaves 10; each parameter is parsed twice, once for the test and once for the
            // value.
            pageSize = this.CheckNum(context.Request["pageSize"]) == 0 ? pageSize : this.CheckNum(context.Request["pageSize"]);
            pageNum = this.CheckNum(context.Request["pageNum"]) == 0 ? pageNum : this.CheckNum(context.Request["pageNum"]);
            sms_WorkOrderService pService = new sms_WorkOrderService();
            ParamQuery query = new ParamQuery();

            // Limits the list to the worker's own orders with status 790 and ApproveState passed.
            // UsedTime is divided by 60 and rounded to two decimals, so 90 gives 1.50.
            dynamic dt = pService.GetDynamicListWithPaging(query.Select("A.WorkOrderID,A.DistributeDate,A.FinishDate,B.Name,D.Text as ServiceType,E.Code,E.Text as Status,CAST(Round(convert(float,A.UsedTime)/convert(float,60,2),2) as numeric(10,2)) as WorkOrderUsedTime")
            .From("sms_WorkOrder A LEFT JOIN sms_Consumer B on A.ConsumerID=B.ConsumerID left join dbo.sys_code D on A.ServiceType=D.Code left join  dbo.sys_code E on A.Status=E.Code ")
            .AndWhere("WorkerID", user.WorkerCode)
            .AndWhere("A.Status", "790")
            .AndWhere("A.ApproveState", "passed")
            .AndWhere("A.ApproveDate", "datediff(day,A.ApproveDate,getdate()-30)<0", Cp.SQL)
            .OrderBy("A.ApproveDate DESC")
            .Paging(pageNum, pageSize));

            // A null result becomes an empty list, so the client gets an empty JSON array rather
            // than null.
            if (dt == null)
                dt = new List<object>();

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功！", context);
        }

        protected void GetPendingReason(SecureWorker user, HttpContext context)
        {
            sys_codeService pService = new sys_codeService();
            // Returns value/text pairs for the PendingReason code type, with an empty second
            // filter argument.
            var list = pService.GetValueTextListByTypeMicro("PendingReason", "");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        protected void GetReturnReason(SecureWorker user, HttpContext context)
        {
            sys_codeService pService = new sys_codeService();
            var list = pService.GetValueTextListByTypeMicro("ReturnType", "");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        protected void GetFinishReseaon(SecureWorker user, HttpContext context)
        {
            sys_codeService pService = new sys_codeService();
            // Finish reasons come from the PersonCase code type through the fee-specific lookup.
            var list = pService.GetValueTextListByTypeFee("PersonCase");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        protected void GetDiscount(SecureWorker user, HttpContext context)
        {
            sys_codeService pService = new sys_codeService();
            var list = pService.GetValueValueTextListByType("Discount");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        protected void GetPayType(SecureWorker user, HttpContext context)
        {
            sys_codeService pService = new sys_codeService();
            var st = SettingsManager.GetMasterSettings(false);
            var  LandlordOrganizeCode = user.OrganizeCode;
          
            
            // The organization filter is only reconsidered when a worker with an organization code
            // is present; both branches of the HunHeBuShu setting then set it to an empty string.
            if (user !=null && !string.IsNullOrEmpty (user.OrganizeCode)) 
            {
                
                if (!string.IsNullOrEmpty(st.HunHeBuShu) && st.HunHeBuShu == "true")
                {
                    LandlordOrganizeCode = "";
                }
                else
                {
                    LandlordOrganizeCode = "";
                }
            }

            // The filter value chosen above decides which PayType codes are returned.
            var list = pService.GetValueValueTextListByType("PayType", LandlordOrganizeCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        protected void GetPendingApply(SecureWorker user, HttpContext context)
        {
            int pageSize = 10;
            int pageNum = 1;
            pageSize = this.CheckNum(context.Request["pageSize"]) == 0 ? pageSize : this.CheckNum(context.Request["pageSize"]);
            pageNum = this.CheckNum(context.Request["pageNum"]) == 0 ? pageNum : this.CheckNum(context.Request["pageNum"]);

            dynamic obj = null;

            // The condition parameter is parsed as a JSON object only when present; otherwise null
            // is passed to GetPendingApplyList.
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                 obj = (JObject)JsonConvert.DeserializeObject((context.Request["condition"]));
            var dt = new view_WorkOrderService().GetPendingApplyList(user.WorkerCode, pageNum, pageSize,obj);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功！", context);
        }

        protected void GetPendingApplyDetail(SecureWorker user, HttpContext context)
        {
            // The ID is read from workOrderID, or from orkOrderID when the first is absent.
            string workOrderID = context.Request["workOrderID"] ?? context.Request["orkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单信息错误！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            var o = new sms_PendingApplyService().GetDynamic(ParamQuery.Instance()
                .Select("B.PendingType as PendingReason, B.PendingApplyDate,B.PendingApplyRemark,C.Text as ServiceType ,H.name as Province  ,K.name as City,M.name as Town, D.Name,D.DetailAddress")
                .From(" sms_WorkOrder B  \r\n                left join [dbo].sys_code C on C.Code = B.ServiceType left join sms_Consumer D on B.ConsumerID = D.ConsumerID\r\n                left join [dbo].sys_addressCode H ON D.Province = H.id\r\n                 left join [dbo].sys_addressCode K ON D.City = K.id\r\n                 left join [dbo].sys_addressCode M ON D.Town = M.id")
                .AndWhere("B.WorkerID", user.WorkerCode)
                .AndWhere("B.WorkOrderID", workOrderID), true);

            // A missing order is still serialized and sent as a success response.
            if (o != null)
            {
                if (o.PendingReason != null)
                {
                    // The stored pending-type code is replaced by the string CodeString returns
                    // for it before serialization.
                    o.PendingReason = CodeString(o.PendingReason.ToString());
                }
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(o), "操作成功！", context);
        }
    }
}
