/*
 * Implements work-order request actions on a partial handler class, each taking the calling
 * SecureWorker and the current HttpContext. Each action reads its parameters from the request,
 * rejects missing required ones with AjaxFail and NotAcceptable, and calls a gc_* service, usually
 * scoped by the worker's WorkerCode. It writes the outcome as JSON through APIUtility, or as a
 * hand-built string in GetDeviceInfoByNo. GetDistributeOrderAgain can instead forward the whole
 * query to a remote MicroAPI endpoint when the UseNetPort setting is "1". The actions share no
 * state.
 */
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Bralera.Core;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    // 广州项目工单handler
    public partial class GCWorkOrderHandler : BaseHandler
    {
        protected void GetDistributeOrderAgain(SecureWorker user, HttpContext context)
        {
            int pagesize = 10;
            int pageindex = 1;
            // When CheckNum yields 0 the defaults stay. For example, pageSize "20" gives 20, while
            // a missing value gives 10.
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pageindex = CheckNum(context.Request["pageNum"]) == 0 ? pageindex : CheckNum(context.Request["pageNum"]);


            // This prefix always leads the ORDER BY text, so rows sort by WorkOrderID descending
            // first and the requested column only breaks ties. For example, sortWord
            // "A.CreateDate" with sort "1" gives "A.WorkOrderID desc,A.CreateDate desc".
            string orderWrod = "A.WorkOrderID desc,";
            string sortWord = context.Request["sortWord"];
            string servicetype = context.Request["servicetype"];
            string industrytype = context.Request["industrytype"];

            // sortWord is spliced into the order clause, so only a bare identifier or
            // alias.identifier is accepted. "B.Name" passes, but "Name desc" or anything with
            // spaces or symbols falls back to A.CreateDate.
            if (string.IsNullOrEmpty(sortWord) || "A.CreateDate".Equals(sortWord)) sortWord = "A.CreateDate";
            else if (!System.Text.RegularExpressions.Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$")) sortWord = "A.CreateDate";
            string sort = context.Request["sort"];
            // Only "1" maps to desc; "0", a missing value or any other value maps to asc.
            if (sort == "0") sort = "asc";
            else sort = sort == "1" ? "desc" : "asc";
            // condition stays null when the parameter is absent or empty. JSON that is not an
            // object makes the JObject cast throw.
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            // In forwarding mode the local service is skipped and the remote response is written
            // back unchanged. Only the raw condition string is URL-encoded; the parsed condition
            // is used only by the local branch.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                string result = Bralera.Utils.WebRequestHelper.GetData("condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + servicetype + "&industrytype=" + industrytype + "&sort=" + sort + "&pageSize=" + pagesize.ToString() + "&pageNum=" + pageindex.ToString() + "&sortWord=" + sortWord
                    + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                // The local query is limited to the worker's own code, filtered by service and
                // industry type, and paged by pageindex and pagesize.
                var datalist = new gc_WorkOrderService().GetWorkderAgainDistributeList(user.WorkerCode, servicetype, industrytype, pageindex, pagesize, orderWrod + sortWord + " " + sort, condition);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(datalist), "操作成功！", context);
            }
        }

        /// <summary>
        /// 根据项目编号和设备编号查询地址和联系人
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetDeviceInfoByNo(SecureWorker user, HttpContext context)
        {
            string projectNo = context.Request["ProjectNO"];
            string deviceNo = context.Request["DeviceNo"];
            string workorderid = context.Request["WorkOrderID"];
            // WorkOrderID is not required; only the project and device numbers are.
            if (string.IsNullOrEmpty(projectNo) || string.IsNullOrEmpty(deviceNo))
            {
                APIUtility.AjaxFail("0", "参数不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Fetches only the four contact columns for non-deleted rows that match both the
            // device and the project number.
            var data = new gc_WorkOrderService().GetModelList(ParamQuery.Instance().Select("Address,UserName,UserPhone,UserPhone1").AndWhere("DeviceNo", deviceNo).AndWhere("ProjectNO", projectNo).AndWhere("Deleted", 0));
            string returnData = "";
            // The first row that qualifies decides the reply. Rows whose four contact fields are
            // all empty are skipped.
            foreach (var item in data)
            {
                // A row with both address and user name is returned with Lock 1.
                if (!string.IsNullOrEmpty(item.Address) && !string.IsNullOrEmpty(item.UserName))
                {
                    returnData = "{\"Address\":\"" + item.Address + "\",\"UserName\":\"" + item.UserName + "\",\"UserPhone\":\"" + item.UserPhone + "\",\"UserPhone1\":\"" + item.UserPhone1 + "\",\"Lock\":1}";
                    context.Response.Write("{\"data\":" + returnData + ",\"info\":\"ok\",\"status\":0}");
                    return;
                }
                else if (!(string.IsNullOrEmpty(item.Address) && string.IsNullOrEmpty(item.UserName) && string.IsNullOrEmpty(item.UserPhone)) || !string.IsNullOrEmpty(item.UserPhone1))
                {
                    returnData = "{\"Address\":\"" + (string.IsNullOrEmpty(item.Address) ? "" : item.Address) + "\",\"UserName\":\"" + (string.IsNullOrEmpty(item.UserName) ? "" : item.UserName) + "\",\"UserPhone\":\"" + (string.IsNullOrEmpty(item.UserPhone) ? "" : item.UserPhone) + "\",\"UserPhone1\":\"" + (string.IsNullOrEmpty(item.UserPhone1) ? "" : item.UserPhone1) + "\",\"Lock\":0}";
                    context.Response.Write("{\"data\":" + returnData + ",\"info\":\"ok\",\"status\":0}");
                    return;
                }
            }
            // No matching or usable row still yields status 0 "ok", with all fields empty and Lock
            // 0.
            returnData = "{\"Address\":\"\",\"UserName\":\"\",\"UserPhone\":\"\",\"UserPhone1\":\"\",\"Lock\":0}";
            context.Response.Write("{\"data\":" + returnData + ",\"info\":\"ok\",\"status\":0}");
        }

        /// <summary>
        /// 广州项目行业分类
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetGCIndustryType(SecureWorker user, HttpContext context)
        {
            // The service call is keyed only by the worker code; no request parameters are read.
            dynamic data = new gc_ProjectListService().GetMaterialTypeList(user.WorkerCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        /// <summary>
        /// 广州项目服务类型
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetGCServiceType(SecureWorker user, HttpContext context)
        {
            string industrytype = context.Request["IndustryType"];
            if (string.IsNullOrEmpty(industrytype))
            {
                APIUtility.AjaxFail("0", "行业分类不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Service types are listed for one industry type within the worker's scope.
            dynamic data = new gc_ProjectListService().GetServiceTypeList(user.WorkerCode, industrytype);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        // 审核状态分类
        public class AuditWorkType
        {
            public int Count;

            public string AuditStatus;

            public string AuditStatusName;
        }

        /// <summary>
        /// 界面按审核状态分类
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetGCAuditWorkTypeList(SecureWorker user, HttpContext context)
        {
            string industrytype = context.Request["industrytype"];
            // The auditstatus value is passed as the third argument. Both parameters may be null,
            // since neither is checked.
            string brand = context.Request["auditstatus"];
            dynamic data = new gc_ProjectListService().GetGCAuditWorkTypeList(user.WorkerCode, industrytype, brand);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }



        /// <summary>
        /// 项目工单物料
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetGcWorkOrderMaterials(SecureWorker user, HttpContext context)
        {
            string workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Always queries with the fixed "passed" value, so callers cannot pick another status.
            dynamic data = new gc_WorkOrderMaterialsService().GetGcWorkOrderMaterials(workOrderID, "passed");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }


        /// <summary>
        /// 项目申请退货
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void ApplyGcMaterialRecycle(SecureWorker user, HttpContext context)
        {
            string materials = context.Request["material"];
            // The literal "[]" is rejected here. Any other text goes on to JSON parsing.
            if (string.IsNullOrEmpty(materials) || materials == "[]")
            {
                APIUtility.AjaxFail("0", "退货物料信息不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }

            string logisticsbillno = context.Request["LogisticsBillNo"];
            string logisticscompany = context.Request["LogisticsCompany"];
            string remark = context.Request["remark"];
            // The material text must be a JSON array, or the JArray cast throws.
            JArray jsonObj = (JArray)JsonConvert.DeserializeObject(materials);
            var res = new gc_WorkOrderMaterialsService().CreateReturn(user.WorkerCode, jsonObj, logisticscompany, logisticsbillno, workOrderID, remark);
            // A result above zero counts as success. Zero or negative values report failure with
            // NotAcceptable.
            if (res > 0)
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(res), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.NotAcceptable, context);
            }
        }



        /// <summary>
        /// 退料-确认交付
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void FinishBackMaterial(SecureWorker user, HttpContext context)
        {
            string workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Only WorkOrderID is required. Express details, signature and remark are passed
            // through even when null.
            string expressnumber = context.Request["ExpressNumber"];
            string expressselectvalue = context.Request["ExpressSelectValue"];
            string remark = context.Request["Remark"];
            string usersign = context.Request["UserSign"];
            int res = new gc_WorkOrderMaterialsService().UpdateGcReturn(workOrderID, user.WorkerCode, expressselectvalue, expressnumber, usersign, remark);
            if (res > 0)
            {
                APIUtility.AjaxSuccess(res.ToString(), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.NotAcceptable, context);
            }
        }



        /// <summary>
        /// Returns false, so a host that checks this property, such as the ASP.NET pipeline for an
        /// IHttpHandler, creates a fresh instance per request instead of reusing this one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
