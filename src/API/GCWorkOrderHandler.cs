/*
 * Routes API keys to handler methods by request type: plain GET and POST, and secure GET and POST
 * that also pass the authenticated SecureWorker on to the method. Keys a switch does not list fall
 * through to the same-named base handler. The methods shown read request parameters, query or
 * update records through service classes, and write the outcome with APIUtility.AjaxSuccess or
 * AjaxFail. The most involved path updates a work order team's workload shares: it checks the
 * caller's membership, validates every share and their total, and only then writes the rates.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Core;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Bralera.Web.WebAPI.API
{
    public partial class GCWorkOrderHandler : BaseHandler
    {

        #region "HTTP-GET"
        /// <summary>
        /// Unauthenticated GET handles only the courier list itself; every other key is passed to
        /// the base GET handler.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "ExpressCompany":
                    this.GetExpressCompany(context);
                    break;
                default:
                    base.HandleHttpGET(apiKey, context);
                    break;
            }
        }
        #endregion

        #region "HTTP-POST"
        /// <summary>
        /// No POST keys are handled here, so every plain POST reaches the base handler unchanged.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {

                default:
                    base.HandleHttpPOST(apiKey, context);
                    break;
            }
        }
        #endregion

        #region "安全HttpPost"
        /// <summary>
        /// Several keys, including SubWorkInfoMsg, ReturnWorkOrder, DistributeWorker and
        /// GetDeviceInfoByNo, are also routed in the secure GET switch, so the same method serves
        /// either verb.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "SubWorkInfoMsg":
                    this.SubWorkInfoMsg(user, context);
                    break;
                case "CreateOrder":
                    this.CreateOrder(user, context);
                    break;
                case "DistributeWorker":
                    this.DistributeWorker(user, context);
                    break;
                case "ReturnWorkOrder": //退回工单
                    this.ReturnWorkOrder(user, context);
                    break;
                case "GetDeviceInfoByNo":
                    this.GetDeviceInfoByNo(user, context);
                    break;
                case "AuditWorkOrder":
                    this.AuditWorkOrder(user, context);
                    break;
                case "UpdateWorkerMembersRadio":
                    this.UpdateWorkerMembersRadio(user, context);
                    break;
                case "ApplyGcMaterialRecycle":
                    this.ApplyGcMaterialRecycle(user, context);
                    break;
                case "FinishBackMaterial":
                    this.FinishBackMaterial(user, context);
                    break;
                default:
                    base.HandleSecureHttpPOST(apiKey, user, context);
                    break;
            }
        }
        #endregion

        #region 安全HttpGet
        /// <summary>
        /// Secure GET carries most of the read endpoints; the worker passed in is what the methods
        /// below use to scope queries and permissions.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "DistributeWorker":
                    this.DistributeWorker(user, context);
                    break;
                case "ProjectList":
                    this.ProjectList(user, context);
                    break;
                case "ReturnWorkOrder": //退回工单
                    this.ReturnWorkOrder(user, context);
                    break;
                case "SubWorkInfoMsg":
                    this.SubWorkInfoMsg(user, context);
                    break;
                case "GetDistributeOrder":
                    this.GetDistributeOrder(user, context);
                    break;
                case "GetDistributeOrderAgain":
                    this.GetDistributeOrderAgain(user, context);
                    break;
                case "GetUnFinishWork":
                    this.GetUnFinishWork(user, context);
                    break;
                case "GetGCUnFinishWork":
                    this.GetGCUnFinishWork(user, context);
                    break;
                case "GetGCFinishWork":
                    this.GetGCFinishWork(user, context);
                    break;
                case "GetWorkOrderDetail":
                    this.GetWorkOrderDetail(user, context);
                    break;
                case "GetWorkTypeCount":
                    this.GetWorkTypeCount(user, context);
                    break;
                case "GetDistributeWorkCount":
                    this.GetDistributeWorkCount(user, context);
                    break;
                case "GetDistributeAgainWorkCount":
                    this.GetDistributeAgainWorkCount(user, context);
                    break;
                case "GetStaticDistributeData":
                    this.GetStaticDistributeData(user, context);
                    break;
                case "GetHistoryWork":
                    this.GetHistoryWork(user, context);
                    break;
                case "GetFinishWorkTypeCount":
                    this.GetFinishWorkTypeCount(user, context);
                    break;
                case "GetServiceRule":
                    this.GetServiceRule(user, context);
                    break;
                case "SysCode":
                    this.SysCode(user, context);
                    break;
                case "SysCodeCount":
                    this.SysCodeCount(user, context);
                    break;
                case "GetWorkerList":
                    this.GetWorkerList(user, context);
                    break;
                case "GetDeviceInfoByNo":
                    this.GetDeviceInfoByNo(user, context);
                    break;
                case "GetGCIndustryType":
                    this.GetGCIndustryType(user, context);
                    break;
                case "GetGCServiceType":
                    this.GetGCServiceType(user, context);
                    break;
                case "GetAuditWorkTypeCount":
                    this.GetAuditWorkTypeCount(user, context);
                    break;
                case "GetGCAuditWorkTypeList":
                    this.GetGCAuditWorkTypeList(user, context);
                    break;
                case "GetWorkOrderListByStatus":
                    this.GetWorkOrderListByStatus(user, context);
                    break;
                case "GetGCFinishedWorkTypeList":
                    this.GetGCFinishedWorkTypeList(user, context);
                    break;
                case "GetGCUnSignWorkTypeList":
                    this.GetGCUnSignWorkTypeList(user, context);
                    break;
                case "GetWorkerMembers":
                    this.GetWorkerMembers(user, context);
                    break;
                case "GetGcWorkOrderMaterials":
                    this.GetGcWorkOrderMaterials(user, context);
                    break;
                default:
                    base.HandleSecureHttpGET(apiKey, user, context);
                    break;
            }
        }



        #endregion
        
        #region 获取快递公司
        /// <summary>
        /// Reached from the unauthenticated GET switch, so no worker is involved; it returns the
        /// value, text and picture entries stored under the "CourierCompany" system code type.
        /// </summary>
        protected void GetExpressCompany(HttpContext context)
        {

            sys_codeService service = new sys_codeService();
            List<Object> data = service.GetValueValueTextPicListByType("CourierCompany");

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }
        #endregion
        
        #region 修改工作人员比例
        /// <summary>
        /// 修改工作人员比例
        /// </summary>
        public void UpdateWorkerMembersRadio(SecureWorker user, HttpContext context)
        {
            // WorkOrderID, Remark and membersRadio come from the request; Remark is read but not
            // used further in this method.
            string WorkOrderID = context.Request["WorkOrderID"];
            string Remark = context.Request["Remark"];
            string membersRadio = context.Request["membersRadio"];
            // Looks up the caller's own member row on this work order, matched by the worker code
            // of the authenticated user.
            gc_WorkOrderWorkerMembers self = new gc_WorkOrderWorkerMembersService().GetModel(
    ParamQuery.Instance().Select("*").AndWhere("WorkOrderID", WorkOrderID).AndWhere("WorkerCode", user.WorkerCode), true);
            // Only a member of the work order may change the shares: a missing WorkOrderID or no
            // matching row returns 403 before anything is parsed or written.
            if (string.IsNullOrEmpty(WorkOrderID) || self == null)
            {
                APIUtility.AjaxFail("1", "无权修改该工单", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
         
            // membersRadio is a JSON object whose "membersRadio" property holds the list of
            // shares.
            dynamic membersRadioJson = JsonConvert.DeserializeObject(membersRadio);//工作人员信息
           
            int count = 0;//默认总量为0
            // If the property is absent, both loops are skipped and the method still reports
            // success without changing any rows.
            if (membersRadioJson["membersRadio"] != null)
            {
                // The property is turned back into text and parsed again, so it may hold either a
                // JSON array or a string containing array JSON.
                JArray membersArray = (JArray)JsonConvert.DeserializeObject(membersRadioJson["membersRadio"].ToString());

                #region

                // This first pass only validates and sums; nothing is written until every entry
                // has passed, so a bad entry leaves all rates unchanged.
                foreach (JToken membersJson in membersArray)
                {

                    String id = membersJson["id"].ToString();//WorkOrderWorkerMembersID主表ID
                    string radio = membersJson["radio"].ToString();//工作量比例 
                    // An empty share stops the request; the row is looked up by id only to put
                    // that worker's name into the message.
                    if (String.IsNullOrEmpty(radio))
                    {
                        gc_WorkOrderWorkerMembers model0 = new gc_WorkOrderWorkerMembersService().GetModel(
    ParamQuery.Instance().Select("*").AndWhere("id", id), true);
                        APIUtility.AjaxFail("1", model0.WorkerName + "设置的比例不能为空", System.Net.HttpStatusCode.NotImplemented, context);
                        return;
                    }
                    // Shares are summed as whole-number percentages, for example 60 + 30 + 10 =
                    // 100.
                    count = count + Convert.ToInt32(membersJson["radio"].ToString());

                }
                // The total must be exactly 100: with shares 50 and 40 the reply says the sum is
                // 90% and no rate is written.
                if (count != 100)//工作量未满100
                {
                    APIUtility.AjaxFail("1", "目前工作量总和为" + count + "%,未达到100%", System.Net.HttpStatusCode.NotImplemented, context);
                    return;
                }
                else
                {
                    // Second pass writes each share into the Rate column; the update also filters
                    // on WorkOrderID, so an id that belongs to another work order matches no row.
                    foreach (JToken membersJson in membersArray)
                    {

                        String id = membersJson["id"].ToString();//WorkOrderWorkerMembersID主表ID
                        string radio = membersJson["radio"].ToString();//工作量比例 
                        int result = new gc_WorkOrderWorkerMembersService().Update(
                            ParamUpdate.Instance().Column("Rate", radio).AndWhere("id", id).AndWhere("WorkOrderID", WorkOrderID));
                    }
                }
                #endregion

            }

            // Sent both when the rates were written and when no membersRadio list was supplied.
            APIUtility.AjaxSuccess("1", "操作成功！", context);

        }

        #endregion
        
        #region  获取工作人员列表（任务小组修改比例）
        /// <summary>
        /// 获取工作人员列表（任务小组修改比例）
        /// </summary>
        public void GetWorkerMembers(SecureWorker user, HttpContext context)
        {
            // Returns the members of the given work order with leaders first (IsLeader desc),
            // limited to the id, code, name, leader flag and work order columns.
            string workorderid = context.Request["workorderid"];
 
            List<gc_WorkOrderWorkerMembers> list = new gc_WorkOrderWorkerMembersService().GetModelList(
ParamQuery.Instance().Select("ID,WorkerCode,WorkerName,IsLeader,WorkOrderID").AndWhere("WorkOrderID", workorderid).OrderBy("IsLeader desc"));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
        #endregion
        

        #region 工程已完成工单类型列表
        /// <summary>
        /// 工程已完成工单类型列表
        /// </summary>
        /// <param name="user">当前登录工号</param>
        /// <param name="context"></param>
        protected void GetGCFinishedWorkTypeList(SecureWorker user, HttpContext context)
        {
            // The date filter is always passed as an empty string; only the free-text content from
            // the request narrows the result.
            string fromDate = "";
            string content = context.Request["content"]; //输入内容

            dynamic data = new gc_ProjectListService().GetGCFinishedWorkTypeList(user.WorkerCode,
                fromDate, content);

            // The service result is serialized as is, scoped to the current worker's code.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);

        }

        #endregion

        #region 工程按工单状态获取工单
        /// <summary>
        /// 工程按工单状态获取工单
        /// </summary>
        /// <param name="user">当前登录工号</param>
        /// <param name="context"></param>
        protected void GetWorkOrderListByStatus(SecureWorker user, HttpContext context)
        {//质量审核
            // Queries are scoped to the logged-in worker, not to any worker code in the request.
            string workerCode = user.WorkerCode;
            //15 派单已主管审核2、工单结算完成7
            string auditstatus = context.Request["auditstatus"];//状态
            // Paging defaults to 10 rows on page 1.
            int PageSize = 10; // 每页记录数 .
            int PageIndex = 1; // 当前页码 . 
            // When CheckNum yields 0 for pageSize or pageNum, the default is kept.
            PageSize = CheckNum(context.Request["pageSize"]) == 0 ? PageSize : CheckNum(context.Request["pageSize"]);
            PageIndex = CheckNum(context.Request["pageNum"]) == 0 ? PageIndex : CheckNum(context.Request["pageNum"]);
            // WorkOrderID descending is always the primary order key, so the requested field only
            // orders rows within the same work order id.
            string orderby = "A.WorkOrderID desc,";//按时间排序提前
            string sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "A.CreateDate" : context.Request["sortWord"];//排序字段
            // sortWord is concatenated into the order clause, so only a bare identifier or a
            // table.column pair is accepted; anything else falls back to A.CreateDate.
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
            {
                sortWord = "A.CreateDate";
            }
            string industrytype = context.Request["industrytype"];
            // A missing sort means ascending.
            string sort = context.Request["sort"] ?? "asc";//0顺1倒
            dynamic condition = null;
            // The optional condition parameter is parsed as a JSON object and handed to the query
            // as is; when absent, null is passed.
            if (!string.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);

            #region 排序
            // Numeric codes are mapped: "0" becomes asc and "1" becomes desc.
            if (sort == "0")
            {
                sort = "asc";
            }
            else if (sort == "1")
            {
                sort = "desc";
            }
            // Because sort is also concatenated, any value other than asc or desc (in any letter
            // case) is replaced with asc; for example sortWord "A.CreateDate" with sort "1" gives
            // "A.WorkOrderID desc,A.CreateDate desc".
            if (!string.Equals(sort, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sort, "desc", StringComparison.OrdinalIgnoreCase))
            {
                sort = "asc";
            }
            #endregion


            //工程质量审核
            //用户编码，服务类型，工单状态，分页大小，排序
            dynamic data = new gc_WorkOrderService().GetGCAuditWorkOrderList(user.WorkerCode, "",
                industrytype, auditstatus, PageIndex, PageSize, orderby + sortWord + " " + sort, condition);
            // The audit list for the given industry type and audit status, paged and ordered as
            // built above, is serialized and returned.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);

        }
        #endregion





    }
}
