/*
 * Work-order query endpoints for a worker. Each handler reads its parameters from the request,
 * builds or delegates a database query, and writes the result back through APIUtility as JSON or a
 * message. GetReturningData lists returned orders in a time window. GetWorkOrderSettleDemo looks
 * up a settlement rule by service type and brand. The two search handlers share the same paging
 * and sort parsing and pass a combined order string plus an optional JSON condition to
 * view_WorkOrderService.
 */
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bralera.Web.WebAPI.API {
    public partial class WorkOrderHandler : BaseHandler {

        /// <summary>
        /// Lists returned work orders joined with consumer, address and code-text tables. The
        /// worker filter comes from the request's WorkerCode, while the assigner filter uses the
        /// logged-in user's code.
        /// </summary>
        protected void GetReturningData(SecureWorker user, HttpContext context) {
            string workername = user.WorkerCode;
            string nworkername = context.Request["WorkerCode"];
            string fromStr = String.Format(@" [dbo].[sms_WorkOrder] a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id left join sys_code d on a.BackType=d.code left join sys_code e on a.ServiceType=e.code");
            // A missing flagtime counts as "0". The flags pick today ("0"), the current week ("1")
            // or the current month ("2") by AssignTime. Any other value leaves assignstr empty.
            string flag = context.Request["flagtime"] != null ? context.Request["flagtime"] : "0";
            string assignstr = string.Empty;
            if (flag == "0") {
                assignstr = "DateDiff(dd,AssignTime,getdate())=0 ";
            }
            if (flag == "1") {
                assignstr = "datediff(week,AssignTime,getdate())=0 ";
            }
            if (flag == "2") {
                assignstr = "datediff(month,AssignTime,getdate())=0 ";
            }
            // Only orders with status 713 or 1596 and a non-empty workerid are kept.
            ParamQuery p1 = ParamQuery.Instance().Select("  a.workorderid,a.BackDateTime,a.BackType,a.BackRemark,d.text as BackTypeName,c.DetailAddress,b.mobile,b.tel,b.phone,b.Name,e.text as ServiceTypeName ").From(fromStr)
                .AndWhere("workerid", nworkername).AndWhere("assigntime ", assignstr, Cp.SQL)
                .AndWhere("Status", @"(a.Status='713' or a.Status='1596')", Cp.SQL)
                .AndWhere("assigner ", workername)
                .AndWhere("workerid", "workerid <> '' and workerid is not null", Cp.SQL);
            sms_WorkOrderService inService = new sms_WorkOrderService();
            List<Object> workOrderList = inService.GetDynamicList(p1);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(workOrderList), "操作成功！", context);
        }
         

        /// <summary>
        /// Returns the service-rule content matching the order's service type and the brand of its
        /// first product row. If no rule matches, it sends a placeholder message instead of JSON.
        /// </summary>
        protected void GetWorkOrderSettleDemo(SecureWorker user, HttpContext context) {

            string workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID)) {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            sms_WorkOrderService woService = new sms_WorkOrderService();
            string servicetype = woService.GetField<string>(ParamQuery.Instance().Select("ServiceType").From("sms_WorkOrder ").AndWhere("WorkOrderID", workOrderID));
            sms_WorkOrderService s = new sms_WorkOrderService();
            // Product rows are matched by BillNo equal to the work-order ID. Only the first row's
            // Brand is used.
            List<Object> resarr = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().Select("Brand").AndWhere("BillNo", workOrderID));
            if (resarr.Count > 0) {
                dynamic pro = resarr[0];
                dynamic barnds = pro.Brand;
                dynamic content = s.GetField<string>(ParamQuery.Instance().Select("Content").From("sms_ServiceRule ").AndWhere("ServiceType", servicetype).AndWhere("Brand", barnds));
                if (string.IsNullOrEmpty(content)) {
                    APIUtility.AjaxSuccessMsg("暂无设置", "操作成功！", context);
                } else {
                    APIUtility.AjaxSuccessMsg(ApiUtils.StringToJson(content), "操作成功！", context);
                }
            } else {
                APIUtility.AjaxFail("0", "工单信息有误", System.Net.HttpStatusCode.NotAcceptable, context);
            }
        }

        /// <summary>
        /// Paged search of work orders for the logged-in worker, optionally narrowed by mobile and
        /// a JSON condition.
        /// </summary>
        protected void SearchWorkOrder(SecureWorker user, HttpContext context) {
            int pagesize = 10;
            int pageindex = 1;
            // A CheckNum result of 0 keeps the default page size of 10 and page number of 1.
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pageindex = CheckNum(context.Request["pageNum"]) == 0 ? pageindex : CheckNum(context.Request["pageNum"]);
            // Priority always sorts first. For example, sortWord "CreateTime" with sort "1" gives
            // the order string "Priority desc,CreateTime desc".
            var s_order = "Priority desc,";
            string sortOrder = context.Request["sortWord"];
            if (String.IsNullOrEmpty(sortOrder) || "DistributeDate".Equals(sortOrder)) sortOrder = "DistributeDate";
            // Only letters, digits and underscores are accepted as the sort column; anything else
            // falls back to DistributeDate.
            if (!Regex.IsMatch(sortOrder, @"^[A-Za-z0-9_]+$")) sortOrder = "DistributeDate";
            string sort = context.Request["sort"];
            // Only "1" gives descending order; "0", a missing value or any other value gives
            // ascending.
            if (sort == "0")
                sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else
                sort = "asc";
            dynamic condition = null;       // 实际是 object类型，这样在下面可以做判断

            string mobile = context.Request["mobile"];

            // The condition is parsed only when present, so the service receives null otherwise.
            // JSON that is not an object makes the JObject cast throw.
            if (!String.IsNullOrEmpty(context.Request["condition"])) condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            var view_WorkOrder = new view_WorkOrderService().SearchWorkOrderList(user.WorkerCode, mobile, pageindex, pagesize, s_order +sortOrder+" "+ sort, condition);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(view_WorkOrder), "操作成功！", context);
        }
        /// <summary>
        /// Same paging, sorting and condition handling as SearchWorkOrder, plus an organization
        /// restriction for service-point users.
        /// </summary>
        protected void ServiceSearchWorkOrder(SecureWorker user, HttpContext context)
        {
            int pagesize = 10;
            int pageindex = 1;
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pageindex = CheckNum(context.Request["pageNum"]) == 0 ? pageindex : CheckNum(context.Request["pageNum"]);
            var s_order = "Priority desc,";
            string sortOrder = context.Request["sortWord"];
            string mobile = context.Request["mobile"];
            if (String.IsNullOrEmpty(sortOrder) || "DistributeDate".Equals(sortOrder)) sortOrder = "DistributeDate";
            if (!Regex.IsMatch(sortOrder, @"^[A-Za-z0-9_]+$")) sortOrder = "DistributeDate";
            string sort = context.Request["sort"];
            if (sort == "0")
                sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else
                sort = "asc";
            string WorkOrganize = "";
            // The worker code is matched against a system user's mobile, then that user's
            // organization is loaded. If either lookup finds nothing, WorkOrganize stays empty.
            sys_user user1 = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", user.WorkerCode), true);
            sys_organize org1 = user1 == null ? null : new sys_organizeService().GetModel(ParamQuery.Instance().AndWhere("OrganizeCode", user1.OrganizeCode), true);
            if (org1 != null)
            {
                // Only organizations whose NetPointType is "02" or "03" pass their OrganizeCode to
                // the search. Other types pass an empty string.
                if (org1.NetPointType == "02" || org1.NetPointType == "03")
                {
                    WorkOrganize = org1.OrganizeCode;
                }
            }
            dynamic condition = null;       // 实际是 object类型，这样在下面可以做判断

            if (!String.IsNullOrEmpty(context.Request["condition"])) condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            var view_WorkOrder = new view_WorkOrderService().ServiceSearchWorkOrderList(user.WorkerCode, mobile, pageindex, pagesize, s_order + sortOrder + " " + sort, condition, WorkOrganize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(view_WorkOrder), "操作成功！", context);
        }
    }
}
