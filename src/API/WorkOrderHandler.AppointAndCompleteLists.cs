/*
 * Serves paged work-order lists for the calling worker: appointed orders, completed orders, and
 * completed orders for the worker's whole organization. Each handler reads paging, sort and filter
 * values from the request and builds an order clause of the form "Priority desc," plus a column
 * and a direction. It passes that clause and a parsed JSON condition to view_WorkOrderService,
 * then writes the serialized rows through APIUtility.AjaxSuccess. The two completed-order handlers
 * first require a worker record or a sys_user row matching the worker code, and they map the sort
 * flag the opposite way from the appointment handler.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.Text.RegularExpressions;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Lists appointed orders for user.WorkerCode, with no account check; rows are always
        /// ordered by Priority descending before the requested column.
        /// </summary>
        protected void GetWorkAppiont(SecureWorker user, HttpContext context)
        {
            int pagesize = 10;
            int pagenum = 1;
            // A CheckNum result of 0 keeps the defaults of 10 rows and page 1.
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenum = CheckNum(context.Request["pageNum"]) == 0 ? pagenum : CheckNum(context.Request["pageNum"]);
            var sortField = "Priority desc,";
            var sortWord = context.Request["sortWord"];
            if (string.IsNullOrEmpty(sortWord))
                sortWord = "AppointedTime";
            // Only identifier-like text, optionally dotted, reaches the order clause;
            // "o.AppointedTime" passes, while "AppointedTime desc" fails on the space and falls
            // back to AppointedTime.
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                sortWord = "AppointedTime";
            var sort = context.Request["sort"];
            // Here "0" means ascending and "1" means descending; any other value, including a
            // missing one, becomes ascending.
            if (sort == "0")
                sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else
                sort = "asc";
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            // For example, sortWord "AppointedTime" and sort "1" give "Priority desc,AppointedTime
            // desc".
            var data = new view_WorkOrderService().GetWorkAppiontList(user.WorkerCode, pagenum, pagesize, sortField + sortWord + " " + sort, condition);
            // A null result becomes an empty list, so the client receives an empty array rather
            // than a null payload.
            if (data == null)
                data = new List<dynamic>();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        /// <summary>
        /// Lists completed orders assigned to user.WorkerCode, optionally filtered by service type,
        /// trimmed keywords and booking date.
        /// </summary>
        protected void GetWorkComplete(SecureWorker user, HttpContext context)
        {
            // With no worker record, a sys_user whose UserMobile equals the worker code still lets
            // the request through; with neither, the call fails with code "-2" and HTTP 406.
            var stateInfo = new sms_workerService().GetWorkerModel(user.WorkerCode);
            if (stateInfo == null)
            {
                var sysUser = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", user.WorkerCode));
                if (sysUser == null)
                {
                    APIUtility.AjaxFail("-2", "该账号已经被锁定，请联系系统管理员", HttpStatusCode.NotAcceptable, context);
                    return;
                }
            }
            int pagesize = 10;
            int pagenum = 1;
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenum = CheckNum(context.Request["pageNum"]) == 0 ? pagenum : CheckNum(context.Request["pageNum"]);
            var sortField = "Priority desc,";
            var sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "DistributeDate" : context.Request["sortWord"];
            // An invalid sort column falls back to DistributeDate, as a missing one does.
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                sortWord = "DistributeDate";
            var servicetype = context.Request["servicetype"];
            var sort = context.Request["sort"] ?? "asc";
            // 获取【搜索】的关键词
            var keywords = context.Request["keywords"];
            // 获取【预约成功】的日期
            var booktime = context.Request["booktime"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            // 排序规则：升序转换成降序
            if (sort == "1")
            {
                // This mapping is the reverse of GetWorkAppiont: "1" is ascending and "0" is
                // descending.
                sort = "asc";
            }
            else if (sort == "0")
            {
                sort = "desc";
            }
            else if (!string.Equals(sort, "desc", System.StringComparison.OrdinalIgnoreCase))
            {
                // A literal "desc" in any letter case is passed through exactly as sent, so "DESC"
                // stays "DESC"; every other value becomes "asc".
                sort = "asc";
            }

            // 使用服务层方法【GetWorkCompleteList】获取工单列表
            var data = new view_WorkOrderService().GetWorkCompleteList(user.WorkerCode, servicetype, pagenum, pagesize, sortField + sortWord + " " + sort, condition, keywords, booktime);
            
            // The result is serialized as returned, with no empty-list substitution.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        /// <summary>
        /// Applies the same account check and parameter handling as GetWorkComplete, but scopes the
        /// list to user.OrganizeCode instead of the worker code.
        /// </summary>
        protected void GetWorkCompleteByOrganizeCode(SecureWorker user, HttpContext context)
        {
            var stateInfo = new sms_workerService().GetWorkerModel(user.WorkerCode);
            if (stateInfo == null)
            {
                var sysUser = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", user.WorkerCode));
                if (sysUser == null)
                {
                    APIUtility.AjaxFail("-2", "该账号已经被锁定，请联系系统管理员", HttpStatusCode.NotAcceptable, context);
                    return;
                }
            }
            int pagesize = 10;
            int pagenum = 1;
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenum = CheckNum(context.Request["pageNum"]) == 0 ? pagenum : CheckNum(context.Request["pageNum"]);
            var sortField = "Priority desc,";
            var sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "DistributeDate" : context.Request["sortWord"];
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                sortWord = "DistributeDate";
            var servicetype = context.Request["servicetype"];
            var sort = context.Request["sort"] ?? "asc";
            // 获取【搜索】的关键词
            var keywords = context.Request["keywords"];
            // 获取【预约成功】的日期
            var booktime = context.Request["booktime"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            // 排序规则：升序转换成降序
            if (sort == "1")
            {
                sort = "asc";
            }
            else if (sort == "0")
            {
                sort = "desc";
            }
            else if (!string.Equals(sort, "desc", System.StringComparison.OrdinalIgnoreCase))
            {
                sort = "asc";
            }

            // 使用服务层方法【GetWorkCompleteByOrganizeCode】获取工单列表
            var data = new view_WorkOrderService().GetWorkCompleteByOrganizeCode(user.OrganizeCode, servicetype, pagenum, pagesize, sortField + sortWord + " " + sort, condition, keywords, booktime);

            // The rows cover the whole organization, so workers sharing an OrganizeCode receive
            // the same list for the same parameters.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }
    }
}
