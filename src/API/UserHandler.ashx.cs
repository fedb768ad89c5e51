/*
 * Serves worker-facing API requests: a dashboard of pending-item counts, issuing or refreshing an
 * access token, and building a shop link from a mobile number. GetWorkerCount runs one count query
 * per category through the service classes, gets the foreign-order figure from
 * GetWorkForeignCount, and writes every total as JSON under a "workcount" key. GetDataForLogin
 * loads or creates the worker's token row, stamps it with a new value from CreateTokenValue and a
 * seven-day window, then returns the worker, the token and an MD5 hash. All responses go out
 * through APIUtility.AjaxSuccess or AjaxFail on the given context.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.Security.Cryptography;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using System.Web.Security;

namespace Bralera.Web.WebAPI.API
{
    public partial class UserHandler : BaseHandler
    {
        /// <summary>
        /// Queries run only when both WorkerCode and OrganizeCode are non-empty; otherwise the same
        /// thirteen keys are sent, all zero, still as a success.
        /// </summary>
        public static void GetWorkerCount(View_WorkerLogin worker, string pass, HttpContext context)
        {
            // These zero starting values are what the else branch reports.
            int unhelpRepairCounts = 0;
            int unsalePrductServiceCount = 0;
            int countAccept = 0;
            int countAssociateOrder = 0;
            int countConsumer = 0;

            int countConsumerReturn = 0;

            int countConsumerDistribution = 0;

            int messageCount = 0;

            int memoCount = 0;
            int repairRemindCount = 0;
            int foreignOrderCount = 0;
            int userWebMessageCount = 0;
            int unDistributeForeignOrderCount = 0;

            if (!string.IsNullOrEmpty(worker.WorkerCode) && !string.IsNullOrEmpty(worker.OrganizeCode))
            {
                // The status filter is passed as raw SQL (Cp.SQL) so an OR of two statuses fits in
                // one AndWhere; the count is orders assigned to this WorkerCode in Distribution or
                // ReAssignment.
                countAccept = new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder ").AndWhere("WorkerID", worker.WorkerCode).AndWhere("Status", string.Format("(Status='{0}' or Status='{1}')", WorkOrder_Enums.Status.Distribution, WorkOrder_Enums.Status.ReAssignment), Cp.SQL));//待维修订单--安维

                // OrganizeCode can hold several comma-separated codes; this query and the next
                // three use only the first, e.g. "A01,B02" gives "A01".
                countConsumer = new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder ").AndWhere("ReceivePoint", worker.OrganizeCode.Split(',')[0]).AndWhere("IsDistribution_CSM", "(IsDistribution_CSM!='1')", Cp.SQL).AndWhere("Status", WorkOrder_Enums.Status.ApplyForServiceSuccess));

                countConsumerReturn = new sms_ConsumerService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_Consumer ").AndWhere("Organize", worker.OrganizeCode.Split(',')[0]));//待回访订单--客服

                countConsumerDistribution = new sms_WorkerOrganizeService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkerOrganize").AndWhere("IsDeleted", 0).AndWhere("OrganizeCode", worker.OrganizeCode.Split(',')[0]));

                messageCount = new sms_maintainLogService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_maintainLog ").AndWhere("OperateOrgnaize", worker.OrganizeCode.Split(',')[0]));

                memoCount = new sms_WorkerMemoService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkerMemo ").AndWhere("status", "0").AndWhere("Deleted", "0").AndWhere("WorkerCode", worker.WorkerCode));

                // Unlike the queries above, this one passes the whole OrganizeCode string, not its
                // first entry.
                repairRemindCount = new sms_WXRepairService().GetField<int>(ParamQuery.Instance().Select("count(*)").From(" sms_WXRepair ").AndWhere("ServiceStatus", "0").AndWhere("Organize", worker.OrganizeCode));

                // Counts orders this worker dispatched that are in Distribution or ReAssignment
                // and have no WorkerID assigned yet.
                countAssociateOrder = new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder")
                    .AndWhere("DispatchWorkerID", worker.WorkerCode)
                    .AndWhere("Status", " (Status= '" + WorkOrder_Enums.Status.ReAssignment + "' or Status= '" + WorkOrder_Enums.Status.Distribution + "' )", Cp.SQL)
                    .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL)
                    );

                unDistributeForeignOrderCount = GetWorkForeignCount(worker.WorkerCode, worker.OrganizeCode);

                //调入
                unhelpRepairCounts = new sms_WXRepairService().GetWorkForeignUserCount(worker.WorkerCode, worker.OrganizeCode);

                // These are filled only through the ref parameters of the call below.
                int outCount = 0;
                int totalCount = 0;

                // The call is made for unsalePrductServiceCount, which it fills through its ref
                // parameter.
                List<object> list = new sms_WXRepairService().GetUserWXReportServiceList("", worker.OrganizeCode, 10, 1, ref totalCount, ref unsalePrductServiceCount, ref outCount, "", "");

                // Matches ConsumerID against WorkerNo rather than WorkerCode and counts rows with
                // HasCheck 0.
                userWebMessageCount = new sys_WebMessageService().GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("ConsumerID", worker.WorkerNo).AndWhere("HasCheck", 0));
                foreignOrderCount = new view_WorkOrderService().GetForeignDistributeOrderCount(worker.WorkerCode, worker.OrganizeCode);

                dynamic data = new
                {
                    unhelpRepairCounts = unhelpRepairCounts,
                    foreignOrderCount = foreignOrderCount,
                    unsalePrductServiceCount = unsalePrductServiceCount,
                    countAssociateOrder = countAssociateOrder,
                    countAccept = countAccept,
                    countConsumer = countConsumer,
                    countConsumerReturn = countConsumerReturn,
                    repairRemindCount = repairRemindCount,
                    countConsumerDistribution = countConsumerDistribution,
                    userWebMessageCount = userWebMessageCount,
                    memoCount = memoCount,
                    messageCount = messageCount,
                    unDistributeForeignOrderCount = unDistributeForeignOrderCount
                };
                // The body is built by concatenation, giving {"workcount":{...}} with the
                // serialized counts as the inner object.
                APIUtility.AjaxSuccess("{\"workcount\":" + JsonAllStringConvert.SerializeObject(data) + "}", "操作成功", context);
            }
            else
            {
                // Same key set as the success branch, so clients read one shape whether or not the
                // queries ran.
                dynamic data = new
                {
                    unhelpRepairCounts = unhelpRepairCounts,
                    foreignOrderCount = foreignOrderCount,
                    unsalePrductServiceCount = unsalePrductServiceCount,
                    countAssociateOrder = countAssociateOrder,
                    countAccept = countAccept,
                    countConsumer = countConsumer,
                    countConsumerReturn = countConsumerReturn,
                    repairRemindCount = repairRemindCount,
                    countConsumerDistribution = countConsumerDistribution,
                    userWebMessageCount = userWebMessageCount,
                    memoCount = memoCount,
                    messageCount = messageCount,
                    unDistributeForeignOrderCount = unDistributeForeignOrderCount
                };

                APIUtility.AjaxSuccess("{\"workcount\":" + JsonAllStringConvert.SerializeObject(data) + "}", "操作成功", context);
            }
        }

        //获取外地接单方式下待接的调出单数量
        public static int GetWorkForeignCount(string WorkerCode, string OrganizeCode)
        {
            // Counts orders that wait for repair, have been sent out (IsDistribution_CSM 1), are
            // not yet taken (DistributionType 0) and use foreign-order allotment, whose address
            // town falls in a province mapped to this organization, and which belong to another
            // receiving point.
            var list = new List<object>();
            var svc = new sms_WorkOrderService();
            var detailSvc = new sms_WorkOrderProductsService();
            // Null becomes empty and each single quote is doubled because the value is spliced
            // into SQL text below, e.g. ab'c becomes ab''c.
            string safeOrganizeCode = (OrganizeCode ?? string.Empty).Replace("'", "''");
            // Only the address alias F is filtered on; the other joins do not narrow the count.
            ParamQuery pq = ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder A Left JOIN sms_ConsumerAddress F on A.ConsumerAddressId=F.ID LEFT JOIN sms_Consumer B on A.ConsumerID=B.ConsumerID left join dbo.sys_code D on A.ServiceType=D.Code left join  dbo.sys_code E on A.Status=E.Code ");
            pq.AndWhere("A.Status", "(A.Status= '" + WorkOrder_Enums.Status.ApplyForServiceSuccess + "'  )", Cp.SQL);//待维修订单
            pq.AndWhere("A.IsDistribution_CSM ", "1");//判断是否调出
            pq.AndWhere("A.DistributionType ", "0");//判断是否未接单
            pq.AndWhere("A.DistributionStatus ", WorkOrder_Enums.AllotOrderMethp.ForeignOrder);//调出方式为外地接单
            pq.AndWhere("F.Town ", string.Format(" F.Town in ( select ProvinceID from sys_userProvinceMap where UserCode='{0}')", safeOrganizeCode), Cp.SQL);//判断当前区域属于ProvinceID
            pq.AndWhere("A.ReceivePoint ", string.Format("A.ReceivePoint!='{0}'", safeOrganizeCode), Cp.SQL);//判断不是本机构的订单

            return svc.GetField<int>(pq);
        }
        /// <summary>
        /// Each call issues a new token value and resets the window to seven days from now, whether
        /// the row is new or existing.
        /// </summary>
        public static void GetDataForLogin(sms_worker worker, string pass, HttpContext context)
        {

            var token = new AccessTokenService().GetToken(worker.WorkerCode, worker.WorkerNo);

            int result = 0;
            // A token whose WorkerCode is null is treated as no stored token, so a new row is
            // inserted.
            if (token.WorkerCode == null)
            {
                token = new AccessToken();
                token.createTime = DateTime.Now;
                token.endTime = DateTime.Now.AddDays(7);
                token.ipaddress = ApiUtils.GetIPAdress(HttpContext.Current.Request);
                token.token = CreateTokenValue();
                token.WorkerAgent = HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"];
                token.WorkerCode = worker.WorkerCode;
                token.WorkerNo = worker.WorkerNo;
                token.WorkerName = worker.WorkerName;
                result = new AccessTokenService().InsertModel(token);
            }
            else
            {
                token.createTime = DateTime.Now;
                token.endTime = DateTime.Now.AddDays(7);
                token.ipaddress = ApiUtils.GetIPAdress(HttpContext.Current.Request);
                // The previous token value is overwritten, so a client holding the old one no
                // longer matches the stored row.
                token.token = CreateTokenValue();
                token.WorkerAgent = HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"];
                result = new AccessTokenService().UpdateModel(token);
            }

            // A result of 0 from InsertModel or UpdateModel is taken as failure and answered with
            // GatewayTimeout before any hash or worker data is built.
            if (result == 0)
            {
                APIUtility.AjaxFail("0", "登录出错,请稍后再试!", HttpStatusCode.GatewayTimeout, context);
                return;
            }
            // Hashes WorkerNo followed by the password, e.g. "W1" and "p" hash "W1p"; the hex from
            // HashPasswordForStoringInConfigFile is uppercase, so it is lowered.
            string hashCode = FormsAuthentication.HashPasswordForStoringInConfigFile(worker.WorkerNo + pass, "MD5").ToLower();

            // An empty Mobile still returns the full worker, token and hash payload, but flagged
            // as a failure with Conflict status.
            if (string.IsNullOrEmpty(worker.Mobile))
            {
                APIUtility.AjaxFail("{\"worker\":" + Newtonsoft.Json.JsonConvert.SerializeObject(worker) + ", \"token\":\"" + token.token + "\", \"hashCode\":\"" + hashCode + "\"}", "手机号码为空", HttpStatusCode.Conflict, context);
                return;
            }
            else
            {
                APIUtility.AjaxSuccess("{\"worker\":" + Newtonsoft.Json.JsonConvert.SerializeObject(worker) + ", \"token\":\"" + token.token + "\", \"hashCode\":\"" + hashCode + "\"}", "操作成功", context);
            }
        }

        /// <summary>
        /// Sixteen bytes from the cryptographic generator become 32 lowercase hex characters;
        /// BitConverter.ToString yields pairs like "AB-CD", so the dashes are removed.
        /// </summary>
        private static string CreateTokenValue()
        {
            byte[] bytes = new byte[16];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        /// <summary>
        /// When the mobile parameter is missing or empty, nothing is written to the response.
        /// </summary>
        protected void WorkerQRCode(HttpContext context)
        {

            string mobile = context.Request["mobile"];
            string masterWorkerCode = string.Empty;
            string masterAccount = string.Empty;
            if (!string.IsNullOrEmpty(mobile))
            {


                // The mobile value is appended to the query string as given.
                string workerUrl = AppSettingConfigGet.ServiceShopUrl + "index.html?url=oneself&TJMobile=" + mobile;


                APIUtility.AjaxSuccess("{\"WorkerUrl\":\"" + workerUrl + "\"}", "生成成功", context);
            }
        }
    }
}
