/*
 * Request handlers for consumer contact numbers, assigning a worker to an order, and listing
 * orders to distribute. When GetUseNetPort("UseNetPort") returns "1", DistributeWorker and both
 * list methods forward the request to the remote WorkOrderHandler.ashx at the "InternatAddress"
 * setting and write its reply back unchanged. Otherwise they call the local services. Local
 * results go out through APIUtility.AjaxSuccess or AjaxFail, and each failure path returns right
 * after writing its reply.
 */
using System.Web;
using System.Net;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cp = Bralera.Core.Cp;



namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Adds a phone number to the consumer named by consumerid. It fills the first empty slot
        /// among Tel, Phone and SpareMobile, then writes a work-order log entry.
        /// </summary>
        public void EditConsumerMobile(SecureWorker user, HttpContext context)
        {
            string consumerid = context.Request["consumerid"];
            string mobile = context.Request["Mobile"];
            string workorderid = context.Request["workorderid"];
            string name = context.Request["contactname"];
            string sex = context.Request["contactsex"];
            string tag = context.Request["contactproperty"] == null ? "" : context.Request["contactproperty"];
            // The consumer is loaded before any validation. Its fields are read later to pick the
            // slot to fill and to build the log text.
            var consumerModel = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("*").AndWhere("consumerid", consumerid));
            if (string.IsNullOrEmpty(mobile))
            {
                APIUtility.AjaxFail("0", "手机号码不能为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            mobile = mobile.Trim();
            // Only the upper bound is checked here. Each pattern below needs 1, two digits and
            // eight digits, so with this cap only numbers of exactly 11 characters can pass.
            if (mobile.Length > 11)
            {
                APIUtility.AjaxFail("0", "手机号的位数错误，请检查！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The number is accepted if any one of the three prefix patterns matches. A number
            // that matches none gets the format error at the end.
            string regex1 = "^1(33|49|53|73|74|77|80|81|89|99|90|91|92|93|94|95|96|97)\\d{8}$";
            Regex reg1 = new Regex(regex1);
            string regex2 = "^1(30|31|32|45|46|55|56|66|71|75|76|85|86)\\d{8}";
            Regex reg2 = new Regex(regex2);
            string regex3 = "^1(34|35|36|37|38|39|47|48|50|51|52|57|58|59|72|78|82|83|84|87|88|98)\\d{8}";
            Regex reg3 = new Regex(regex3);
            if (reg1.IsMatch(mobile) || reg2.IsMatch(mobile) || reg3.IsMatch(mobile))
            {
                // Rejects the number if any non-deleted consumer already has it in Mobile, Phone
                // or SpareMobile, or anywhere inside Tel. The query does not exclude the current
                // consumer, so adding a number it already holds is also rejected.
                var other = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("ConsumerID,Mobile,Tel,Phone").AndWhere("Deleted", "0")
                       .AndWhere("", string.Format("(Mobile = '{0}' or Tel like '%{0}%' or Phone = '{0}' or SpareMobile='{0}')", mobile), Cp.SQL));
                if (other != null && !string.IsNullOrEmpty(other.ConsumerID))
                {
                    APIUtility.AjaxFail("0", "该号码已经被使用，请联系客服进行处理！", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                else
                {
                    // The slots are tried in order: Tel, Phone, SpareMobile. When all three are
                    // filled, the last branch overwrites SpareMobile. The contact name is
                    // contactname plus contactsex, or the stored Name plus contactsex if
                    // contactname is empty; for example, Name "A" with sex "B" gives "AB".
                    if (string.IsNullOrEmpty(consumerModel.Tel))
                    {
                        // Only the Tel slot stores the contact name in Name. The other slots store
                        // it in RVPerson.
                        new sms_ConsumerService().Update(ParamUpdate.Instance().Column("Name", !string.IsNullOrEmpty(name) ? name + sex : consumerModel.Name + sex)
                            .Column("TelTag", tag).Column("Tel", mobile).AndWhere("ConsumerID", consumerModel.ConsumerID));
                    }
                    else if (string.IsNullOrEmpty(consumerModel.Phone))
                    {
                        new sms_ConsumerService().Update(ParamUpdate.Instance().Column("RVPerson", !string.IsNullOrEmpty(name) ? name + sex : consumerModel.Name + sex)
                            .Column("PhoneTag", tag).Column("Phone", mobile).AndWhere("ConsumerID", consumerModel.ConsumerID));
                    }
                    else if (string.IsNullOrEmpty(consumerModel.SpareMobile))
                    {
                        new sms_ConsumerService().Update(ParamUpdate.Instance().Column("RVPerson", !string.IsNullOrEmpty(name) ? name + sex : consumerModel.Name + sex)
                            .Column("SpareMobileTag", tag).Column("SpareMobile", mobile).AndWhere("ConsumerID", consumerModel.ConsumerID));
                    }
                    else
                    {
                        new sms_ConsumerService().Update(ParamUpdate.Instance().Column("RVPerson", !string.IsNullOrEmpty(name) ? name + sex : consumerModel.Name + sex)
                            .Column("SpareMobileTag", tag).Column("SpareMobile", mobile).AndWhere("ConsumerID", consumerModel.ConsumerID));
                    }
                    // The log is written only after the update. The text names the worker, the
                    // consumer, the number and the contact details, and it is attached to the
                    // given workorderid.
                    new sms_WorkOrderService().InsertWorkOrderLog(workorderid, user.WorkerName + "师傅添加" + consumerModel.Name + "手机号码" + mobile + "," + name + sex + tag, "", user.WorkerCode, consumerModel.ConsumerID,"");
                    APIUtility.AjaxSuccess("0", "添加成功！", context);
                }
            }
            else
            {
                APIUtility.AjaxFail("0", "手机格式有误！", HttpStatusCode.NotAcceptable, context);
                return;
            }
        }


        /// <summary>
        /// Assigns the worker in WorkCode to the order in WorkOrderID, recording the calling user's
        /// WorkerCode as the one who assigned it.
        /// </summary>
        public void DistributeWorker(SecureWorker user, HttpContext context)
        {
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // Forwarding mode passes only WorkOrderID, WorkCode, token and api. None of these
                // are checked locally, so validation is left to the remote side.
                var result = WebRequestHelper.PostData("WorkOrderID=" + context.Request["WorkOrderID"] + "&WorkCode=" + context.Request["WorkCode"] + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                var WorkerCode = context.Request["WorkCode"];
                var WorkOrderID = context.Request["WorkOrderID"];
                if (string.IsNullOrEmpty(WorkOrderID))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                else if (WorkOrderID.Contains("AT"))
                {
                    sms_AlarmTaskService service = new sms_AlarmTaskService();
                    var worker_Model = new sms_workerService().GetModel(ParamQuery.Instance().Select("WorkerName,Mobile,WorkerCode,WXNumber").AndWhere("WorkerCode", WorkerCode));

                    // The worker's WXNumber from the lookup is passed along with the assignment. A
                    // result above zero counts as success; anything else sends the "-1" failure
                    // code.
                    int res = new sms_AlarmTaskService().DistributeWorkerOrder(WorkOrderID, user.WorkerCode, WorkerCode, worker_Model.WXNumber);
                    if (res > 0)
                    {
                        APIUtility.AjaxSuccess("0", "分配成功！", context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("-1", "分配失败,稍后再试", HttpStatusCode.NotAcceptable, context);
                    }
                }
                else
                {
                    var service = new sms_WorkOrderService();
                    var worker_Model = new sms_workerService().GetModel(ParamQuery.Instance().Select("WorkerName,Mobile,WorkerCode,WXNumber").AndWhere("WorkerCode", WorkerCode));
                    // Same contract as the alarm-task branch: a row count above zero means the
                    // assignment succeeded.
                    int res = service.DistributeWorkerOrder(WorkOrderID, user.WorkerCode, WorkerCode, worker_Model.WXNumber);
                    if (res > 0)
                    {
                        APIUtility.AjaxSuccess("0", "分配成功！", context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("-1", "分配失败,稍后再试", HttpStatusCode.NotAcceptable, context);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one page of orders for the calling worker, sorted by priority first and then by
        /// the requested field.
        /// </summary>
        protected void GetDistributeOrder(SecureWorker user, HttpContext context)
        {
            int pageSize = 10;
            int pageNum = 1;
            // If CheckNum returns 0 for a value, the default is kept, which is 10 per page and
            // page 1.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            // The prefix ensures urgent orders stay on top whatever sort field the client picks.
            string Priority = "Priority desc,";//无论怎样排序紧急的工单都按照优先级排序
            string sortWord = context.Request["sortWord"];
            string servicetype = context.Request["servicetype"];
            //防止排序字段为空报错
            if (string.IsNullOrEmpty(sortWord) || "DistributeDate".Equals(sortWord) || !Regex.IsMatch(sortWord, "^[A-Za-z_][A-Za-z0-9_.]*$"))
                sortWord = "DistributeDate";
            string sort = context.Request["sort"];
            // "1" means descending and any other value ascending. For example, sortWord
            // "CreateDate" with sort "1" gives "Priority desc,CreateDate desc".
            if (sort == "0")
                sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else
                sort = "asc";
            dynamic condition = null;
            // The condition must be a JSON object string. It is parsed before the mode check, so
            // bad JSON throws even when the request would be forwarded.
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // The forwarded query rebuilds the condition from the raw request text, not from
                // the parsed object. It sends the already-normalised paging and sort values.
                var result = WebRequestHelper.GetData("condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + servicetype + "&sort=" + sort + "&pageSize=" + pageSize + "&pageNum=" + pageNum + "&sortWord=" + sortWord + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                // The locally parsed condition, or null if none was sent, goes to the view service
                // with the full order clause.
                dynamic data = new view_WorkOrderService().GetWorkderDistributeList(user.WorkerCode, servicetype, pageNum, pageSize, Priority + sortWord + " " + sort, condition);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
            }
        }

        /// <summary>
        /// Same as GetDistributeOrder, plus a keywords filter, and scoped by the user's
        /// OrganizeCode as well as their WorkerCode.
        /// </summary>
        protected void GetClerkDistributeOrder(SecureWorker user, HttpContext context)
        {
            int pageSize = 10;
            int pageNum = 1;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            string Priority = "Priority desc,";//无论怎样排序紧急的工单都按照优先级排序
            string sortWord = context.Request["sortWord"];
            string keywords = context.Request["keywords"];
            string servicetype = context.Request["servicetype"];
            // Applies the same sort-field rule as GetDistributeOrder, with DistributeDate as the
            // fallback.
            if (string.IsNullOrEmpty(sortWord) || "DistributeDate".Equals(sortWord) || !Regex.IsMatch(sortWord, "^[A-Za-z_][A-Za-z0-9_.]*$"))
                sortWord = "DistributeDate";
            string sort = context.Request["sort"];
            if (sort == "0")
                sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else
                sort = "asc";
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // Both the condition and keywords are URL-encoded because they are free text. The
                // other forwarded values are numbers, fixed words or identifier-checked names.
                var result = WebRequestHelper.GetData("condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + servicetype + "&sort=" + sort + "&pageSize=" + pageSize + "&pageNum=" + pageNum + "&sortWord=" + sortWord + "&keywords=" + HttpUtility.UrlEncode(keywords) + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                // The keywords are passed through as received, and may be null when the client
                // sends none.
                dynamic data = new view_WorkOrderService().GetClerkDistributeOrder(user.WorkerCode, user.OrganizeCode, servicetype, pageNum, pageSize, Priority + sortWord + " " + sort, condition, keywords);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
            }
        }
    }
}
