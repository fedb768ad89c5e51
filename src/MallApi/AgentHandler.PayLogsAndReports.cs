using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json;
using System;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 申请退款
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void RejectPayLog(SecureWorker user, HttpContext context)
        {
            int result = 0;
            var json = getJson(context);
            JObject body = (JObject)JsonConvert.DeserializeObject(json);
            if (body["payLogBillNo"] == null || body["payLogBillNo"].ToString() == "")
            {
                APIUtility.AjaxFail("0", "收款单号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var PayLogBillNo = body["payLogBillNo"].ToString();
            var Remark = "";
            // remark is optional and defaults to empty.
            if (body["remark"] != null)
            {
                Remark = body["remark"].ToString();
            }
            gc_RetailsalesPayLogService service = new gc_RetailsalesPayLogService();
            // The service returns 0 when the refund cannot be applied, and this is reported as a
            // bill status problem. Any other value counts as success.
            result = service.RetailsalesPayLogReFoundNew(PayLogBillNo, Remark, user.WorkerCode, "");
            if (result == 0)
            {
                APIUtility.AjaxFail("-1", "申请退款失败，请检查收款单状态!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            else
            {
                APIUtility.AjaxSuccess("1", "申请退款成功!", context);
                return;
            }

        }
        /// <summary>
        /// 删除未审核的收款单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void DeleteRetailsalesPayLog(SecureWorker user, HttpContext context)
        {
            var json = getJson(context);
            JObject body = (JObject)JsonConvert.DeserializeObject(json);
            if (body["payLogBillNo"] == null || body["payLogBillNo"].ToString() == "")
            {
                APIUtility.AjaxFail("0", "收款单号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var PayLogBillNo = body["payLogBillNo"].ToString();
            gc_RetailsalesPayLogService service = new gc_RetailsalesPayLogService();
            string state = service.GetField<string>(ParamQuery.Instance().Select("Status").AndWhere("PayLogBillNo", PayLogBillNo));
            // Only status "0" may be deleted. A null status from an unknown bill number also fails
            // this check and gets the already-reviewed message.
            if (state != "0")
            {
                APIUtility.AjaxFail("0", "已审核数据不可删除!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // This is a soft delete. Deleted is set to 1 and the update person and time are
            // recorded, but the row stays. A result of 0 means no row matched.
            int result = service.Update(ParamUpdate.Instance().Column("Deleted", 1).Column("UpdatePerson", user.WorkerCode).Column("UpdateDate", DateTime.Now).AndWhere("PayLogBillNo", PayLogBillNo));
            if (result > 0)
            {
                APIUtility.AjaxSuccess("1", "删除成功!", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "删除失败!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        /// <summary>
        /// 账号单据报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetOrderStatisticalReport(SecureWorker user, HttpContext context)
        {
            // Only OrganizeCode, IsSelfView and UserCode are loaded, so the report service works
            // only from these fields. The same query is used by each report method below.
            sys_user sys_user = new sys_userService().GetModel(ParamQuery.Instance()
            .Select("OrganizeCode,IsSelfView,UserCode")
            .AndWhere("UserCode", user.WorkerCode)
            .AndWhere("IsEnable", 1));
            var List = new StatisticalReportService().GetOrderStatisticalReport(sys_user);
            APIUtility.AjaxSuccess("操作成功", JsonAllStringConvert.SerializeObject(List), context);
        }
        /// <summary>
        /// 销售报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetSalesStatisticalReport(SecureWorker user, HttpContext context)
        {
            sys_user sys_user = new sys_userService().GetModel(ParamQuery.Instance()
            .Select("OrganizeCode,IsSelfView,UserCode")
            .AndWhere("UserCode", user.WorkerCode)
            .AndWhere("IsEnable", 1));
            var List = new StatisticalReportService().GetSalesStatisticalReport(sys_user);
            APIUtility.AjaxSuccess("操作成功", JsonAllStringConvert.SerializeObject(List), context);
        }
        /// <summary>
        /// 消费者报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetConsumerStatisticalReport(SecureWorker user, HttpContext context)
        {
            sys_user sys_user = new sys_userService().GetModel(ParamQuery.Instance()
            .Select("OrganizeCode,IsSelfView,UserCode")
            .AndWhere("UserCode", user.WorkerCode)
            .AndWhere("IsEnable", 1));
            var List = new StatisticalReportService().GetConsumerStatisticalReport(sys_user);
            APIUtility.AjaxSuccess("操作成功", JsonAllStringConvert.SerializeObject(List), context);

        }
        /// <summary>
        /// 设备报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetDeviceStatisticalReport(SecureWorker user, HttpContext context)
        {
            sys_user sys_user = new sys_userService().GetModel(ParamQuery.Instance()
            .Select("OrganizeCode,IsSelfView,UserCode")
            .AndWhere("UserCode", user.WorkerCode)
            .AndWhere("IsEnable", 1));
            var List = new StatisticalReportService().GetDeviceStatisticalReport(sys_user);
            
            APIUtility.AjaxSuccess("操作成功", JsonAllStringConvert.SerializeObject(List), context);
        }
    }
}
