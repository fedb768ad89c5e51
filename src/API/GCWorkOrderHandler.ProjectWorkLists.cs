/*
 * Request handlers that read parameters from the HttpContext, query work orders and related
 * records through service classes and ParamQuery builders, and answer through APIUtility with a
 * JSON success or a NotAcceptable failure. Most queries are scoped to the calling SecureWorker's
 * WorkerCode. The methods keep no shared fields, and each one creates its own service instances
 * per call. ReturnWorkOrder either forwards the request to another endpoint or records a return
 * application locally and then writes a work order log entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Web;

namespace Bralera.Web.WebAPI.API
{
    public partial class GCWorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Counts the caller's non-deleted work orders for each industry type, matching StandCode
        /// against user.WorkerCode. Each count is written onto the dynamic item as Count, which
        /// costs one count query per type.
        /// </summary>
        protected void GetGCUnSignWorkTypeList(SecureWorker user, HttpContext context)
        {
            string audit = context.Request["audit"];
            var workTypeDicts = new sms_materialTypeService().GetValueTextByGCType();
            // An audit value of "0" selects orders with no worker assigned; any other value,
            // including a missing one, selects assigned orders. The fragment is a fixed string
            // passed with Cp.SQL rather than request text.
            string WorkerCode = audit == "0" ? @"(WorkerCode is null or WorkerCode='')" : "(WorkerCode is not null and WorkerCode!='')";
            foreach (dynamic workType in workTypeDicts)
            {
                var count = new gc_WorkOrderService().GetField<int>(ParamQuery.Instance().Select(@"count(*)").From("gc_WorkOrder")
                    .AndWhere(@"WorkerCode",WorkerCode,Cp.SQL)
                    .AndWhere("StandCode", user.WorkerCode)
                    .AndWhere("IndustryType", workType.IndustryType)
                    .AndWhere("Deleted", 0)
                    );
                workType.Count = count;
            }
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(workTypeDicts), "操作成功！", context);
        }

        /// <summary>
        /// Fails with code -1 when WorkOrderID is missing or empty; otherwise it serializes
        /// whatever GetWorkOrderInfo returns.
        /// </summary>
        public void GetServiceRule(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("-1", "工单编码出错", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            var resultData = new sms_WorkOrderInfoService().GetWorkOrderInfo(WorkOrderID);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(resultData), "操作成功！", context);
        }

        /// <summary>
        /// Returns the service's finished-count dictionary plus one extra entry, under key "999",
        /// that totals the worker's orders in any of the six listed statuses.
        /// </summary>
        public void GetFinishWorkTypeCount(SecureWorker user, HttpContext context)
        {
            gc_WorkOrderService service = new gc_WorkOrderService();
            string projectno = context.Request["projectno"];
            //获取该施工人已完成的工单类型
            Dictionary<string, int> nameForResultDic = service.GetFinishWorkTypeCount(user.WorkerCode,projectno);
            //获取施工人名下已完成工单之和
            ParamQuery param = ParamQuery.Instance().Select("count(*)").From("gc_WorkOrder A")
                .AndWhere("A.WorkerCode", user.WorkerCode)
                .AndWhere("A.Status", $"(A.Status='{(int)SystemCodes.WorkOrderStatus.SignedContract}' or A.Status='{(int)SystemCodes.WorkOrderStatus.GCApproval}' or A.Status='{(int)SystemCodes.WorkOrderStatus.GCSucceed}' or A.Status='{(int)SystemCodes.WorkOrderStatus.QaApproval}' or A.Status='{(int)SystemCodes.WorkOrderStatus.QaSucceed}' or A.Status='{(int)SystemCodes.WorkOrderStatus.XffkSucceed}')", Cp.SQL);
            // The ProjectNo filter is added only when projectno is supplied; otherwise the total
            // spans every project.
            if (!string.IsNullOrEmpty(projectno))
            {
                param.AndWhere("ProjectNo", projectno);
            }
            int count = service.GetField<int>(param);
            // Dictionary.Add throws on a duplicate key, so the service's dictionary must not
            // already contain "999".
            nameForResultDic.Add("999", count);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(nameForResultDic), "操作成功", context);
        }
        protected void ProjectList(SecureWorker user, HttpContext context)
        {
            var ProjectList = new gc_ProjectListService().GetCommunityListSource();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ProjectList), "操作成功！", context);
            return;
        }
        protected void GetHistoryWork(SecureWorker user, HttpContext context)
        {
            int pageSize = 10;
            int pageNum = 1;
            // A CheckNum result of 0 falls back to the defaults, which are 10 rows per page and
            // page 1.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            // Orders always sort by WorkOrderID descending first, so the requested sortWord acts
            // only as a secondary key, as in "A.WorkOrderID desc,A.CreateDate desc".
            string order = "A.WorkOrderID desc,";
            string sortWord = context.Request["sortWord"];
            // A Content value of the literal text "undefined" is treated as an empty search.
            string Content = context.Request["Content"] == "undefined" ? "" : context.Request["Content"];
            string searchCode = context.Request["servicetype"];
            string projectno = context.Request["projectno"];
            string industrytype = context.Request["industrytype"];
            // Only a bare identifier or one Table.Column pair passes the pattern; anything else
            // falls back to A.CreateDate before it is concatenated into the ORDER BY text.
            if (string.IsNullOrEmpty(sortWord) || "A.CreateDate".Equals(sortWord)
                || !Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
                sortWord = "A.CreateDate";

            string sort = context.Request["sort"];
            // A sort value of "0" gives ascending order, and every other value gives descending.
            if (sort == "0") sort = "asc";
            else if (sort == "1") sort = "desc"; else sort = "desc";
            dynamic fileter = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                fileter = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);

            var result = new gc_WorkOrderService().GetHistoryWork(user.WorkerCode, industrytype, searchCode, projectno, pageNum, pageSize, order + sortWord + " " + sort, fileter,Content);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
        }
        protected void ReturnWorkOrder(SecureWorker user, HttpContext context)
        {
            // When the UseNetPort setting is "1", the form fields are posted to the configured
            // address and the remote reply is written unchanged, so the local validation below
            // does not run.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                string data = "WorkOrderID=" + context.Request["WorkOrderID"] + "&Reason=" + context.Request["Reason"] + "&Remark=" + context.Request["Remark"] + "&token=" + context.Request["token"] + "&api=" + context.Request["api"];
                string result = WebRequestHelper.PostData(data, GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(result);//输出返回值
            }
            else
            {
                string ReasonC = context.Request["Reason"];
                string Remark = context.Request["Remark"];
                string WorkOrderID = context.Request["WorkOrderID"];
                if (string.IsNullOrEmpty(WorkOrderID))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                gc_WorkOrderService gcserviceIns = new gc_WorkOrderService();
                // Loads only WorkOrderID and ServicePoint for the order, skipping deleted ones;
                // ServicePoint is needed later for the log entry.
                var gcModel = gcserviceIns.GetModel(ParamQuery.Instance().Select("WorkOrderID,ServicePoint")
                    .AndWhere("WorkOrderID", WorkOrderID).AndWhere("Deleted", 0),true);

                int i;
                // A missing model or one without a WorkOrderID means the order does not exist or
                // is deleted.
                if (gcModel?.WorkOrderID  == null)
                {
                    APIUtility.AjaxFail("0", "工单信息异常", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                //退回原因
                string Reason = new sys_codeService().GetField<string>(ParamQuery.Instance().Select("Text")
                    .AndWhere("Code", ReasonC));
                //插入工单退回记录
                i = new sms_PendingApplyService().GCCreateBack(WorkOrderID, user.WorkerCode, Reason, "备注:" + Remark);
                // A GCCreateBack result above 0 means the return record was inserted, -1 means the
                // order was already returned, and any other value counts as a failure.
                if (i > 0)
                {
                    // An empty Remark adds nothing to the log text after "申请退回工单:".
                    Remark = !string.IsNullOrEmpty(Remark) ? ":" + Remark : "";
                    Remark = user.WorkerName + "(" + user.WorkerCode + ")申请退回工单:" + Remark + ",退回原因:" + Reason;
                    // The log entry is recorded with status ReturnAppr, and only after the return
                    // record is created successfully.
                    gcserviceIns.InsertWorkOrderLog(WorkOrderID, Remark, ((int)SystemCodes.WorkOrderStatus.ReturnAppr).ToString(), user.WorkerCode, gcModel.ServicePoint,"");
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
                }
                else if (i == -1)
                {
                    APIUtility.AjaxFail("-1", "该工单已经退回!", System.Net.HttpStatusCode.NotAcceptable, context);
                }
                else
                {
                    APIUtility.AjaxFail("-1", "接单失败,稍后再试", System.Net.HttpStatusCode.NotAcceptable, context);
                }
            }
        }
    }
}
