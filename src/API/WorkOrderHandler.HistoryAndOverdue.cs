/*
 * Serves three paged work-order list queries and one settlement summary for the signed-in worker,
 * reading every parameter from the HTTP request and answering through APIUtility. The three list
 * methods share one parsing path: page size and page number with defaults, a sort column checked
 * against an identifier pattern, a direction mapped from "0" or "1", and an optional JSON
 * condition object. Each then makes a single view_WorkOrderService call and serializes the result
 * into the success response. History lists are scoped by worker code or by organize code, and
 * overdue lists by worker code. The settlement method gathers detail lists and adds three separate
 * money totals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单处理
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取已完成和历史的
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetHistoryWork(SecureWorker user, HttpContext context)
        {
            int PageSize = 10;
            int CurrentPageIndex = 1;
            // A CheckNum result of 0 keeps the default, so a missing pageSize gives 10; CheckNum
            // is called twice, once to test the value and once to take it.
            PageSize = CheckNum(context.Request["pageSize"]) == 0 ? PageSize : CheckNum(context.Request["pageSize"]);
            CurrentPageIndex = CheckNum(context.Request["pageNum"]) == 0 ? CurrentPageIndex : CheckNum(context.Request["pageNum"]);
            // Every order string starts with Priority desc, so the requested column only orders
            // work orders of equal priority.
            string OrderField = "Priority desc,";
            string SortField = context.Request["sortWord"];
            var searchServiceType = context.Request["servicetype"];
            // Only names made of letters, digits and underscores that do not start with a digit
            // reach the order text; anything else, and DistributeDate in particular, falls back to
            // finishdate.
            if (string.IsNullOrEmpty(SortField) || "DistributeDate".Equals(SortField) || !Regex.IsMatch(SortField, "^[A-Za-z_][A-Za-z0-9_]*$"))
                SortField = "finishdate";
            var sort = context.Request["sort"];
            var keyWord = context.Request["keywords"];

            if (!string.IsNullOrEmpty(keyWord))
            {
                keyWord = keyWord.Trim();
            }

            // Only "0" yields ascending; "1", empty or any other value yields descending, so
            // sortWord=CreateDate with sort=0 builds "Priority desc,CreateDate asc".
            if (sort == "0") sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else sort = "desc";
            dynamic condition = null;
            // The condition parameter is parsed as JSON and cast to JObject, so it must be a JSON
            // object; it is kept as dynamic and passed to the service unchanged.
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);

            //  条件字典

            string IsRespondents = context.Request["IsRespondents"];
            string SearchTime = context.Request["SearchTime"];//时间查询
            // History is scoped to the worker code here; the trimmed keyword, IsRespondents and
            // SearchTime strings go to the service as received.
            var data = new view_WorkOrderService().GetWorkOrderHistory(user.WorkerCode, searchServiceType, CurrentPageIndex,
                    PageSize, OrderField + SortField + " " + sort, condition, keyWord, IsRespondents, SearchTime);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        /// <summary>
        /// 获取已完成和历史的-根据区域-比如说是上前几节点的
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetHistoryWorkByOrganizeCode(SecureWorker user, HttpContext context)
        {
            // Parses the request exactly as GetHistoryWork does; only the scope of the query
            // differs.
            int PageSize = 10;
            int CurrentPageIndex = 1;
            PageSize = CheckNum(context.Request["pageSize"]) == 0 ? PageSize : CheckNum(context.Request["pageSize"]);
            CurrentPageIndex = CheckNum(context.Request["pageNum"]) == 0 ? CurrentPageIndex : CheckNum(context.Request["pageNum"]);
            string OrderField = "Priority desc,";
            string SortField = context.Request["sortWord"];
            var searchServiceType = context.Request["servicetype"];
            if (string.IsNullOrEmpty(SortField) || "DistributeDate".Equals(SortField) || !Regex.IsMatch(SortField, "^[A-Za-z_][A-Za-z0-9_]*$"))
                SortField = "finishdate";
            var sort = context.Request["sort"];
            var keyWord = context.Request["keywords"];

            if (!string.IsNullOrEmpty(keyWord))
            {
                keyWord = keyWord.Trim();
            }

            if (sort == "0") sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else sort = "desc";
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);

            //  条件字典

            string IsRespondents = context.Request["IsRespondents"];
            string SearchTime = context.Request["SearchTime"];//时间查询
            // Results are matched on the user's organize code rather than on the individual worker
            // code.
            var data = new view_WorkOrderService().GetWorkOrderHistoryByOrganizeCode(user.OrganizeCode, searchServiceType, CurrentPageIndex,
                    PageSize, OrderField + SortField + " " + sort, condition, keyWord, IsRespondents, SearchTime);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        /// <summary>
        /// 获取逾期的工单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetOverTimeWork(SecureWorker user, HttpContext context)
        {
            int PageSize = 10;
            int CurrentPageIndex = 1;
            PageSize = CheckNum(context.Request["pageSize"]) == 0 ? PageSize : CheckNum(context.Request["pageSize"]);
            CurrentPageIndex = CheckNum(context.Request["pageNum"]) == 0 ? CurrentPageIndex : CheckNum(context.Request["pageNum"]);
            string OrderField = "Priority desc,";
            string SortField = context.Request["sortWord"];
            // Unlike the history methods, DistributeDate is accepted here, and the fallback column
            // is OverdueTime.
            if (string.IsNullOrEmpty(SortField) || !Regex.IsMatch(SortField, "^[A-Za-z_][A-Za-z0-9_]*$"))
                SortField = "OverdueTime";
            var sort = context.Request["sort"];
            // The default direction here is ascending, so with no sort or sortWord parameter the
            // order is "Priority desc,OverdueTime asc".
            if (sort == "0") sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else sort = "asc";
            // Overdue lists take no keyword, service type, respondent or time filter; only the
            // condition object narrows them beyond the worker code.
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            //  条件字典

            var data = new view_WorkOrderService().GetWorkOverTimeList(user.WorkerCode, CurrentPageIndex,
                    PageSize, OrderField + SortField + " " + sort, condition);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }
        /// <summary>
        /// 获取工单结算信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetPayList(SecureWorker user, HttpContext context)
        {
            var WorkOrderID = context.Request["WorkOrderID"];
            // An empty or missing WorkOrderID ends the request with a NotAcceptable failure before
            // any lookup.
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                // The view row and the sms_WorkOrder row are loaded by the same WorkOrderID; only
                // the view row is checked, and the sms_WorkOrder row is used only for the
                // fixed-package list.
                var workOrder = new view_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
                var db = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
                // A returned model whose WorkOrderID is null is treated as no such order and
                // answered with a failure.
                if (workOrder.WorkOrderID == null)
                {
                    APIUtility.AjaxFail("0", "工单信息异常", HttpStatusCode.NotAcceptable, context);
                }                
                else
                {
                    var service = new sms_WorkOrderMoneyStorageService();
                    var materialService = new sms_WorkOrderMaterialsService();
                    decimal total = 0;

                    //材料
                    List<Object> materialDet = materialService.GetWorkOrderMaterial(WorkOrderID, user.WorkerCode);//单独部件                  
                    //单品
                    List<Object> productDet = materialService.GetWorkOrderProduct(WorkOrderID, user.WorkerCode);//单品
                    //套餐
                    List<Object> packageDet = materialService.GetWorkOrderTempPackage(WorkOrderID, user.WorkerCode);//临时套餐
                    // Fixed packages are looked up from the sms_WorkOrder row rather than the
                    // worker code, and their amounts are not added to total.
                    object packageMerge = new sms_consumerMaterialService().GetPackageList(db);//固定套餐

                    // total is the sum of three service-level totals (materials, services and
                    // money-storage entries), not of the detail lists returned beside it; for
                    // example 120 + 80 + 15 gives a Total of 215.
                    total += materialService.GetWorkOrderMaterialTotalMoney(WorkOrderID);

                    var serviceDet = materialService.GetWorkOrderService(WorkOrderID, user.WorkerCode);//服务明细
                    total += materialService.GetWorkOrderServiceTotalMoney(WorkOrderID);
                    total += service.GetWorkOrderMoneyStorageTotalMoney(WorkOrderID);
                    var model = service.GetWorkOrderMoneyStorage(WorkOrderID);
                    // The anonymous object's property names become the JSON keys the client reads.
                    var result = new
                    {
                        MaterialDet = materialDet,  //材料
                        ProductDet = productDet, //单品
                        PackageDet = packageDet, //临时套餐
                        ServiceDet = serviceDet, //服务
                        PackageMerge = packageMerge, //固定套餐
                        MoneyStorage = model,  //费用汇总
                        Total = total,//总金额
                    };
                    // The result is serialized with JsonAllStringConvert before AjaxSuccess, the
                    // same path the list methods use.
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
                }
            }
        }
    }
}
