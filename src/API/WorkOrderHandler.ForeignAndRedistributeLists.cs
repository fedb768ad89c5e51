/*
 * Three list endpoints for work-order distribution share one flow: read paging, sort, service
 * type, an optional JSON filter and sometimes keywords from the request, build an ORDER BY style
 * string, query view_WorkOrderService and send the result through APIUtility.AjaxSuccess. Every
 * built order string puts "Priority desc," first, so the client's sort column only orders rows
 * within the same priority. GetDistributeOrderAgain can instead relay the request to a remote
 * handler when the UseNetPort setting is "1".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Models;
using Bralera.Utils;
using System.Text.RegularExpressions;
using System.Web;


namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        #region 国际工单处理

        /// <summary>
        /// 获取国外接单列表
        /// </summary>
        /// <param name="context"></param>
        protected void GetForeignDistributeOrder(SecureWorker user, HttpContext context)
        {
            int intPageSize = 10;
            int intPageNum = 1;
            // When CheckNum returns 0 the default is kept; otherwise its result is used, so
            // pageSize=0 still gives 10 rows.
            intPageSize = CheckNum(context.Request["pageSize"]) == 0 ? intPageSize : CheckNum(context.Request["pageSize"]);
            intPageNum = CheckNum(context.Request["pageNum"]) == 0 ? intPageNum : CheckNum(context.Request["pageNum"]);

            string priorityRanking = "Priority desc,";
            string SortWord = context.Request["sortWord"];
            string KeyWords = context.Request["keywords"];
            string ServiceType = context.Request["servicetype"];
            // A null or empty sortWord becomes DistributeDate; the equality test leaves the value
            // unchanged.
            if (string.IsNullOrEmpty(SortWord) || "DistributeDate".Equals(SortWord)) SortWord = "DistributeDate";
            // Only identifier-shaped names pass, since the value is concatenated into the order
            // string; "Create Date" has a space, fails, and falls back to DistributeDate.
            if (!Regex.IsMatch(SortWord, "^[A-Za-z_][A-Za-z0-9_]*$")) SortWord = "DistributeDate";
            string OrderType = context.Request["sort"];
            // "0" means asc, "1" means desc, and any other value, including none, means asc.
            if (OrderType == "0") OrderType = "asc"; else if (OrderType == "1") OrderType = "desc"; else OrderType = "asc";
            dynamic condition = null;
            // Without a condition parameter the filter stays null; JSON that is not an object
            // throws at the JObject cast.
            if (!string.IsNullOrEmpty(context.Request["condition"])) condition = (JObject) JsonConvert.DeserializeObject(context.Request["condition"]);
            // With sortWord=Amount and sort=1 the order string is "Priority desc,Amount desc".
            var dt = new view_WorkOrderService().GetForeignDistributeOrder(user.WorkerCode, user.OrganizeCode, ServiceType, intPageNum, intPageSize, priorityRanking + SortWord+ " " + OrderType, condition, KeyWords);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功！", context);
        }
        #region 分配工单

        /// <summary>
        /// 获取客服分派工单列表[Model=1]
        /// </summary>
        /// <param name="context"></param>
        protected void GetDistributeOrderAgain(SecureWorker user, HttpContext context)
        {
            int intPageSize = 10;
            int intPageNum = 1;
            intPageSize = CheckNum(context.Request["pageSize"]) == 0 ? intPageSize : CheckNum(context.Request["pageSize"]);
            intPageNum = CheckNum(context.Request["pageNum"]) == 0 ? intPageNum : CheckNum(context.Request["pageNum"]);

            string priorityRanking = "Priority desc,";
            string SortWord = context.Request["sortWord"];
            string ServiceType = context.Request["servicetype"];
            if (string.IsNullOrEmpty(SortWord) || "DistributeDate".Equals(SortWord)) SortWord = "DistributeDate";
            if (!Regex.IsMatch(SortWord, "^[A-Za-z_][A-Za-z0-9_]*$")) SortWord = "DistributeDate";
            string OrderType = context.Request["sort"];
            if (OrderType == "0") OrderType = "asc"; else if (OrderType == "1") OrderType = "desc"; else OrderType = "asc";
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"])) condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            // In relay mode the local query is skipped and the raw condition, sort, token and api
            // values are URL-encoded and forwarded with the checked page and sort column.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                //调用部署在网上的接口
                string strdata = WebRequestHelper.GetData("condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + HttpUtility.UrlEncode(ServiceType) + "&sort=" + HttpUtility.UrlEncode(context.Request["sort"]) + "&pageSize=" + intPageSize + "&pageNum=" + intPageNum + "&sortWord=" + SortWord + "&token=" + HttpUtility.UrlEncode(context.Request["token"]) + "&api=" + HttpUtility.UrlEncode(context.Request["api"]), GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                // The remote reply is written as-is, without the AjaxSuccess wrapper used by the
                // local branch.
                context.Response.Write(strdata);
            }
            else
            {
                // The local query filters by worker code and service type only; no organize code
                // or keywords are passed.
                var dt = new view_WorkOrderService().GetWorkderAgainDistributeList(user.WorkerCode, ServiceType, intPageNum, intPageSize, priorityRanking + SortWord + " " + OrderType, condition);

                // The same success message is returned for an empty list and for a full one.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功！", context);
            }
          
        }
        #endregion


        /// <summary>
        /// 获取客服分派工单列表(关键字查询)[Model=1]
        /// </summary>
        /// <param name="context"></param>
        protected void GetClerkDistributeOrderAgain(SecureWorker user, HttpContext context)
        {
            int intPageSize = 10;
            int intPageNum = 1;
            intPageSize = CheckNum(context.Request["pageSize"]) == 0 ? intPageSize : CheckNum(context.Request["pageSize"]);
            intPageNum = CheckNum(context.Request["pageNum"]) == 0 ? intPageNum : CheckNum(context.Request["pageNum"]);

            string priorityRanking = "Priority desc,";
            string SortWord = context.Request["sortWord"];
            string KeyWords = context.Request["keywords"];
            string ServiceType = context.Request["servicetype"];
            if (string.IsNullOrEmpty(SortWord) || "DistributeDate".Equals(SortWord)) SortWord = "DistributeDate";
            if (!Regex.IsMatch(SortWord, "^[A-Za-z_][A-Za-z0-9_]*$")) SortWord = "DistributeDate";
            string OrderType = context.Request["sort"];
            if (OrderType == "0") OrderType = "asc"; else if (OrderType == "1") OrderType = "desc"; else OrderType = "asc";
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"])) condition = (JObject) JsonConvert.DeserializeObject(context.Request["condition"]);
            // Same inputs as the foreign list, but the keywords go to
            // GetClerkDistributeOrderAgain, scoped by both worker and organize code.
            var dt = new view_WorkOrderService().GetClerkDistributeOrderAgain(user.WorkerCode, user.OrganizeCode, ServiceType, intPageNum, intPageSize, priorityRanking + SortWord + " " + OrderType, condition, KeyWords);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功！", context);
        }
        #endregion


    }
}
