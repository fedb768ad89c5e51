/*
 * Serves heating work-order requests: pending, finished and distributed lists, plus assigning an
 * order to a worker. The list methods read paging, sort and filter parameters and normalize them.
 * They then either forward the request to InternatAddress plus /MicroAPI/GCWorkOrderHandler.ashx,
 * when the UseNetPort setting is "1", or call gc_WorkOrderService for the current user's
 * WorkerCode and write the result through APIUtility. All sort columns pass through IsSafeSortWord
 * before being joined into an ordering string.
 */
using Bralera.Utils;
using Bralera.Models;
using System;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Bralera.Web.WebAPI.API
{
    public partial class GCWorkOrderHandler : BaseHandler
    {
        #region 集成供暖工单

        #region 集成供暖维修工单
        /// <summary>
        /// 获取集成供暖未完成工单
        /// </summary>
        protected void GetGCUnFinishWork(SecureWorker user, HttpContext context)
        {
            var pagesize = 10;
            var pagenum = 1;
            // A zero from CheckNum, for a missing or unusable value, keeps the default, so an
            // absent pageSize gives 10 rows and an absent pageNum gives page 1.
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenum = CheckNum(context.Request["pageNum"]) == 0 ? pagenum : CheckNum(context.Request["pageNum"]);
            // This fixed term always comes first in the ordering string, so the caller's column
            // follows WorkOrderID descending rather than replacing it.
            string orderstr = "A.WorkOrderID desc,";
            string sortword = string.IsNullOrEmpty(context.Request["sortWord"]) ? "A.CreateDate" : context.Request["sortWord"];
            string worktype = context.Request["repairtype"];
            string industrytype = context.Request["industrytype"];
            var sort = context.Request["sort"] ?? "asc";             //获取排序方式 0 1
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
            {
                // A malformed condition, or JSON that is an array rather than an object, throws
                // here, before either the forwarding or the local branch runs.
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            }

            if (sort == "0")
            {
                sort = "asc";
            }
            else if (sort == "1")
            {
                sort = "desc";
            }
            sort = "desc".Equals(sort, StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
            // A sort word that fails the column-name pattern, such as "A.CreateDate desc", is
            // replaced by the default column.
            if (!IsSafeSortWord(sortword))
            {
                sortword = "A.CreateDate";
            }
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // The forwarded query carries the already normalized sort, page and sortWord
                // values, while condition is passed as its raw, URL-encoded text rather than the
                // parsed object. Note that repairtype is sent under the name servicetype.
                var result = WebRequestHelper.GetData(
                          "condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + worktype + "&industrytype=" + HttpUtility.UrlEncode(industrytype) + "&sort=" + sort +
                          "&pageSize=" + pagesize.ToString() + "&pageNum=" + pagenum.ToString() +
                          "&sortWord=" + sortword +
                          "&token=" + context.Request["token"] +
                          "&api=" + context.Request["api"],
                          GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                // The remote reply is written as-is, without the AjaxSuccess wrapper used in the
                // local branch.
                context.Response.Write(result);
            }
            else
            {
                // With defaults the ordering string is "A.WorkOrderID desc,A.CreateDate asc".
                var data = new gc_WorkOrderService().GetGCWorkUnCompleteList(user.WorkerCode, worktype, industrytype, pagenum, pagesize, orderstr + sortword + " " + sort, condition);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
            }
        }

        /// <summary>
        /// 获取集成供暖已完成工单
        /// </summary>
        protected void GetGCFinishWork(SecureWorker user, HttpContext context)
        {
            var pagesize = 10;
            var pagenum = 1;
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenum = CheckNum(context.Request["pageNum"]) == 0 ? pagenum : CheckNum(context.Request["pageNum"]);
            string orderstr = "A.WorkOrderID desc,";
            string sortword = string.IsNullOrEmpty(context.Request["sortWord"]) ? "A.CreateDate" : context.Request["sortWord"];
            string worktype = context.Request["repairtype"];
            string industrytype = context.Request["industrytype"];
            var sort = context.Request["sort"] ?? "asc";  //获取排序方式 0 1
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
            {
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            }
            if (sort == "0")
            {
                sort = "asc";
            }
            else if (sort == "1")
            {
                sort = "desc";
            }
            sort = "desc".Equals(sort, StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
            if (!IsSafeSortWord(sortword))
            {
                sortword = "A.CreateDate";
            }
            // This method reads no UseNetPort setting, so it always queries the local service.
            var data = new gc_WorkOrderService().GetGCWorkCompleteList(user.WorkerCode, worktype, industrytype, pagenum, pagesize, orderstr + sortword + " " + sort, condition);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }
        #endregion
        #region 分单接口
        /// <summary>
        /// 分配工单
        /// </summary>
        /// <param name="user">操作工号</param>
        public void DistributeWorker(SecureWorker user, HttpContext context)
        {
            // Forwarding posts the raw WorkOrderID and WorkCode and leaves all validation to the
            // remote handler.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                var result = WebRequestHelper.PostData(
                          "WorkOrderID=" + context.Request["WorkOrderID"] +
                          "&WorkCode=" + context.Request["WorkCode"] +
                          "&token=" + context.Request["token"] +
                          "&api=" + context.Request["api"],
                          GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                string workcode = context.Request["WorkCode"];
                string workid = context.Request["WorkOrderID"];
                // Only the order id is checked; an empty WorkCode is passed through to
                // DistributeWorkerOrder.
                if (string.IsNullOrEmpty(workid))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                gc_WorkOrderService workorderservice = new gc_WorkOrderService();
                // The user's own WorkerCode and the full user object are passed alongside the
                // target worker code.
                string strResult = workorderservice.DistributeWorkerOrder(workid, user.WorkerCode, workcode, user);
                // The service signals success with the string "0"; any other string is treated as
                // an error message and returned with code "-1" and status 406.
                if (strResult == "0")
                {
                    APIUtility.AjaxSuccess("0", "分配成功！", context);
                }
                else
                {
                    APIUtility.AjaxFail("-1", strResult, System.Net.HttpStatusCode.NotAcceptable, context);
                }
            }
        }
        /// <summary>
        /// 已分配工单查询
        /// </summary>
        /// <param name="user">操作工号</param>
        protected void GetDistributeOrder(SecureWorker user, HttpContext context)
        {
            var pSize = 10;
            var pageNum = 1;
            pSize = CheckNum(context.Request["pageSize"]) == 0 ? pSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

            string orderStr = "A.WorkOrderID desc,";
            string strSord = context.Request["sortWord"];
            // Unlike the two list methods above, the type filter is read from servicetype, not
            // repairtype.
            string worktype = context.Request["servicetype"];
            string industrytype = context.Request["industrytype"];
            // An empty sort word, or one failing the pattern, falls back to A.CreateDate.
            if (string.IsNullOrEmpty(strSord) || "A.CreateDate".Equals(strSord) || !IsSafeSortWord(strSord))
                strSord = "A.CreateDate";
            string strSort = context.Request["sort"];
            // Only "0" and "1" are recognized here, so a literal "desc" yields ascending order,
            // unlike the case-insensitive mapping in the other list methods.
            if (strSort == "0")
                strSort = "asc";
            else if (strSort == "1")
                strSort = "desc";
            else
                strSort = "asc";
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
            {
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            }
            if (GetUseNetPort("UseNetPort") == "1")
            {
                var result = WebRequestHelper.GetData(
                          "condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + worktype + "&industrytype=" + HttpUtility.UrlEncode(industrytype) + "&sort=" + strSort +
                          "&pageSize=" + pSize.ToString() + "&pageNum=" + pageNum.ToString() +
                          "&sortWord=" + strSord +
                          "&token=" + context.Request["token"] +
                          "&api=" + context.Request["api"],
                          GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                // The ordering string is built the same way as in the other list methods, with
                // WorkOrderID descending always leading.
                var data = new gc_WorkOrderService().GetWorkderDistributeList(user.WorkerCode, worktype, industrytype, pageNum, pSize, orderStr + strSord + " " + strSort, condition);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// 排序字段只允许列名（可带表别名）
        /// </summary>
        private static bool IsSafeSortWord(string word)
        {
            // The pattern accepts one identifier optionally preceded by one alias and a dot. For
            // example, "CreateDate" and "A.CreateDate" match, while "A.B.C", "1A" and anything
            // containing spaces, commas or parentheses do not.
            return !string.IsNullOrEmpty(word) && Regex.IsMatch(word, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$");
        }
    }
}
