/*
 * Builds a dashboard of work-order, review-visit, sales and settlement figures for the calling
 * worker and returns it as JSON. The caller is first resolved to an active sms_worker row, or else
 * to a sys_user row that is then treated as a station leader. Seventeen ParamQuery objects are
 * each given a table and an aggregate, then narrowed either by organization for leaders or by
 * worker code for everyone else, with date windows taken against today's date. The queries run one
 * after another through a single sms_WorkOrderService, and the results go into a dictionary whose
 * keys become the JSON field names.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Core.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Writes either a success response carrying the serialized statistics or a failure
        /// response to the context. The user argument supplies only WorkerCode, which is used to
        /// look up the worker or system user.
        /// </summary>
        public void WorkOrderStatistics(HttpContext context, SecureWorker user)
        {

            var req = context.Request;
            // Today's date as text, spliced into every datediff filter below. With datediff(d,
            // createdate, time)=0 a row counts only if it was created on the same calendar day.
            // With datediff(m, ...)=0 it counts only if it was created in the same calendar month,
            // so a row from the last day of the previous month gives 1 and is left out.
            string time = DateTime.Now.ToString("yyyy-MM-dd");

            // Only a worker row with usestatus 1 is taken. When none is found, the ?? operator
            // supplies an empty sms_worker, so the WorkerNo check below decides whether to fall
            // back.
            var workerModel = new sms_workerService().GetModel(ParamQuery.Instance()
                .Select("*")
                .AndWhere("WorkerCode", user.WorkerCode)
                .AndWhere("usestatus", 1)
            ) ?? new sms_worker();
            // Fallback to a system user. Its UserCode fills WorkerCode and WorkerNo, and its
            // OrganizeCode goes into OrganizeName, which the leader branch matches against
            // servicepoint, NetPointCode and OperateOrgnaize.
            if (string.IsNullOrEmpty(workerModel.WorkerNo))
            {
                var userModel = new sys_userService().GetModel(ParamQuery.Instance()
                .Select("*")
                .AndWhere("UserCode", user.WorkerCode)) ?? new sys_user();
                workerModel.OrganizeName = userModel.OrganizeCode;
                workerModel.WorkerCode = userModel.UserCode;
                workerModel.WorkerNo = userModel.UserCode;
                // Forcing the leader flag means a fallback user always gets organization-wide
                // figures rather than per-worker ones.
                workerModel.IsStationLeader = true;
            }
            // Statistics are built only when WorkerNo ended up non-empty. If the fallback user's
            // UserCode is empty too, the request goes to the failure response.
            if (workerModel != null && !string.IsNullOrEmpty(workerModel.WorkerNo))
            {
                sms_WorkOrderService workOrderService = new sms_WorkOrderService();
                ParamQuery query3 = ParamQuery.Instance();
                // query3 through query10 all count sms_WorkOrder rows and differ only in the
                // filters added below: today, today finished, this month, this month finished,
                // then four open counts by serviceType.
                query3.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query4 = ParamQuery.Instance();
                query4.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query5 = ParamQuery.Instance();
                query5.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query6 = ParamQuery.Instance();
                query6.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query7 = ParamQuery.Instance();
                query7.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query8 = ParamQuery.Instance();
                query8.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query9 = ParamQuery.Instance();
                query9.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query10 = ParamQuery.Instance();
                query10.Select(" count(*) as Num").From("sms_WorkOrder");
                ParamQuery query11 = ParamQuery.Instance();
                // The review-log join is on device number alone: a review row meets every maintenance
                // log of its device, so the visits count distinct review rows.
                query11.Select(" count(distinct ReviewLog.ReviewLogId) as Num").From("sms_maintainLog maintainLog left join  sms_ReviewLog ReviewLog on maintainLog.deviceno=ReviewLog.deviceno");
                ParamQuery query12 = ParamQuery.Instance();
                query12.Select(" count(distinct ReviewLog.ReviewLogId) as Num").From("sms_maintainLog maintainLog left join  sms_ReviewLog ReviewLog on maintainLog.deviceno=ReviewLog.deviceno");
                ParamQuery query13 = ParamQuery.Instance();
                // Counts rows in the view; the status condition is added further down in both
                // branches.
                query13.Select(" count(*) as Num").From("View_MaintainLog_DeviceRecord_Consumer");
                ParamQuery query14 = ParamQuery.Instance();
                // query14 and query15 sum TotalMoney from wsi_salesOut for today and this month,
                // and these results go out under the out-stock money keys.
                query14.Select(" sum(TotalMoney) as Num").From("wsi_salesOut");
                ParamQuery query15 = ParamQuery.Instance();
                query15.Select(" sum(TotalMoney) as Num").From("wsi_salesOut");
                ParamQuery query16 = ParamQuery.Instance();
                // query16 and query17 sum GetUserFee on work orders, and these results go out
                // under the sale money keys.
                query16.Select(" sum(GetUserFee) as Num").From("sms_WorkOrder");
                ParamQuery query17 = ParamQuery.Instance();
                query17.Select(" sum(GetUserFee) as Num").From("sms_WorkOrder");
                ParamQuery query18 = ParamQuery.Instance();
                // The left join keeps work orders that have no settlement row. ISNULL makes the
                // amount 0 when nothing matches. Because count(*) counts joined rows, an order
                // with two settlement rows adds 2 to the count, and one with none adds 1.
                query18.Select(" count(*) as UnsettleNum,ISNULL( sum(E.TotalMoney),0) as UnsettledAmount")
                    .From("sms_WorkOrder A left join  [dbo].[sms_ServicePointWorkOrderSettlement] E on E.WorkOrderID = A.WorkOrderID")
                    .AndWhere("", "A.Status in('617','616','785','786','793','959')", Cp.SQL);
                ParamQuery query19 = ParamQuery.Instance();
                // Same shape as query18 but for a single status, so its row gives the settled
                // count and amount.
                query19.Select(" count(*) as settleNum,ISNULL( sum(E.TotalMoney),0) as settledAmount")
                    .From("sms_WorkOrder A left join  [dbo].[sms_ServicePointWorkOrderSettlement] E on E.WorkOrderID = A.WorkOrderID")
                    .AndWhere("", "A.Status='790'", Cp.SQL);
                // The leader flag is nullable, and a null value is read as not a leader, which
                // takes the per-worker branch.
                if (workerModel.IsStationLeader.GetValueOrDefault(false))
                {
                    query3.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL);
                    query4.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL)
                        .AndWhere("", "finishdate>'2019-01-01'", Cp.SQL);
                    query5.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL);
                    query6.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL)
                        .AndWhere("", "finishdate>'2019-01-01'", Cp.SQL);
                    // Open work is counted with no date window, so it includes every unfinished
                    // order of that serviceType regardless of age.
                    query7.AndWhere("servicepoint", workerModel.OrganizeName)
                       .AndWhere("serviceType", "116")
                        .AndWhere("", "finishdate is null", Cp.SQL);
                    query8.AndWhere("servicepoint", workerModel.OrganizeName)
                       .AndWhere("serviceType", "118")
                       .AndWhere("", "finishdate is  null", Cp.SQL);
                    query9.AndWhere("servicepoint", workerModel.OrganizeName)
                       .AndWhere("serviceType", "117")
                       .AndWhere("", "finishdate is  null", Cp.SQL);
                    query10.AndWhere("servicepoint", workerModel.OrganizeName)
                       .AndWhere("serviceType", "1277")
                       .AndWhere("", "finishdate is  null", Cp.SQL);
                    // For leaders, visits are scoped by the organization recorded on the
                    // maintenance log. The DeviceNo condition drops joined rows where no review
                    // row matched, or where the review's device number is empty.
                    query11.AndWhere("maintainLog.OperateOrgnaize", workerModel.OrganizeName)
                        .AndWhere("ReviewLog.DeviceNo", "isnull(ReviewLog.DeviceNo,'')!=''", Cp.SQL)
                        .AndWhere("", "datediff(d,ReviewLog.createdate,'" + time + "')=0", Cp.SQL);
                    query12.AndWhere("maintainLog.OperateOrgnaize", workerModel.OrganizeName)
                        .AndWhere("ReviewLog.DeviceNo", "isnull(ReviewLog.DeviceNo,'')!=''", Cp.SQL)
                        .AndWhere("", "datediff(m,ReviewLog.createdate,'" + time + "')=0", Cp.SQL);
                    query13.AndWhere("OperateOrgnaize", workerModel.OrganizeName);
                    // The field text carries an OR over two ReviewStatus constants and is paired
                    // with the value 1, limiting the view to those two statuses.
                    query13.AndWhere("(ReviewStatus='" + CommonString.UNCALL_WORKREWIVE + "' or ReviewStatus='" + CommonString.EXECUTE_MAINTAINPLAN_STATAUS + "') and 1", 1);
                    query14.AndWhere("NetPointCode", workerModel.OrganizeName)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL);
                    query15.AndWhere("NetPointCode", workerModel.OrganizeName)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL);
                    query16.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL);
                    query17.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL);

                    // Both settlement queries are limited to orders created in the current month.
                    query18.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(m,a.createdate,'" + time + "')=0", Cp.SQL);
                    query19.AndWhere("servicepoint", workerModel.OrganizeName)
                        .AndWhere("", "datediff(m,a.createdate,'" + time + "')=0", Cp.SQL);

                }
                else
                {

                    // Non-leaders are matched on workerid with WorkerCode, not WorkerNo.
                    query3.AndWhere("workerid", workerModel.WorkerCode)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL);
                    query4.AndWhere("workerid", workerModel.WorkerCode)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL)
                        .AndWhere("", "finishdate is not null", Cp.SQL);
                    query5.AndWhere("workerid", workerModel.WorkerCode)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL);
                    query6.AndWhere("workerid", workerModel.WorkerCode)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL)
                        .AndWhere("", "finishdate is not null", Cp.SQL);
                    query7.AndWhere("workerid", workerModel.WorkerCode)
                       .AndWhere("serviceType", "116")
                        .AndWhere("", "finishdate is  null", Cp.SQL);
                    query8.AndWhere("workerid", workerModel.WorkerCode)
                       .AndWhere("serviceType", "118")
                       .AndWhere("", "finishdate is  null", Cp.SQL);
                    query9.AndWhere("workerid", workerModel.WorkerCode)
                       .AndWhere("serviceType", "117")
                       .AndWhere("", "finishdate is  null", Cp.SQL);
                    query10.AndWhere("workerid", workerModel.WorkerCode)
                       .AndWhere("serviceType", "1277")
                       .AndWhere("", "finishdate is  null", Cp.SQL);
                    query11.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("ReviewLog.DeviceNo", "isnull(ReviewLog.DeviceNo,'')!=''", Cp.SQL)
                        .AndWhere("", "datediff(d,ReviewLog.createdate,'" + time + "')=0", Cp.SQL);
                    query12.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("ReviewLog.DeviceNo", "isnull(ReviewLog.DeviceNo,'')!=''", Cp.SQL)
                        .AndWhere("", "datediff(m,ReviewLog.createdate,'" + time + "')=0", Cp.SQL);
                    // The unvisited count stays scoped by organization even in the per-worker
                    // branch, so it is the same figure a leader of that organization would see.
                    query13.AndWhere("OperateOrgnaize", workerModel.OrganizeName);
                    query13.AndWhere("(ReviewStatus='" + CommonString.UNCALL_WORKREWIVE + "' or ReviewStatus='" + CommonString.EXECUTE_MAINTAINPLAN_STATAUS + "') and 1", 1);
                    query14.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL);
                    query15.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL);
                    query16.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("", "datediff(d,createdate,'" + time + "')=0", Cp.SQL);
                    query17.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("", "datediff(m,createdate,'" + time + "')=0", Cp.SQL);
                    query18.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("", "datediff(m,A.createdate,'" + time + "')=0", Cp.SQL); ;
                    query19.AndWhere("WorkerID", workerModel.WorkerCode)
                        .AndWhere("", "datediff(m,A.createdate,'" + time + "')=0", Cp.SQL);
                }

                // Each GetField call runs its query and reads one aggregate as a decimal. Only the
                // first two results are typed; the rest are held as dynamic but still come from
                // GetField<decimal>.
                decimal mydayNum = workOrderService.GetField<decimal>(query3);
                decimal mydayFinishNum = workOrderService.GetField<decimal>(query4);
                dynamic mymonthNum = workOrderService.GetField<decimal>(query5);
                dynamic mymonthFinishNum = workOrderService.GetField<decimal>(query6);
                dynamic myunfinishInstallNum = workOrderService.GetField<decimal>(query7);
                dynamic myunfinishRepairNum = workOrderService.GetField<decimal>(query8);
                dynamic myunfinishMaintainNum = workOrderService.GetField<decimal>(query9);
                dynamic myunfinishSendNum = workOrderService.GetField<decimal>(query10);
                dynamic mydayVisit = workOrderService.GetField<decimal>(query11);
                dynamic mymonthVisit = workOrderService.GetField<decimal>(query12);
                dynamic myunVisit = workOrderService.GetField<decimal>(query13);
                dynamic mydayNdayOutStockMoneyum = workOrderService.GetField<decimal>(query14);
                dynamic mymonthOutStockMoney = workOrderService.GetField<decimal>(query15);
                dynamic mydaySaleMoney = workOrderService.GetField<decimal>(query16);
                dynamic mymonthSaleMoney = workOrderService.GetField<decimal>(query17);
                // GetDynamic returns a row object, so Unsettled and settled each carry a count and
                // an amount rather than a single number.
                dynamic myUnsettled = workOrderService.GetDynamic(query18);
                dynamic mysettled = workOrderService.GetDynamic(query19);
                // Dictionary.Add throws on a repeated key, so every key here must stay unique.
                // Renaming a key changes the JSON field name that the caller receives.
                Dictionary<string, object> myMessage = new Dictionary<string, object>();
                myMessage.Add("dayNum", mydayNum);
                myMessage.Add("dayFinishNum", mydayFinishNum);
                myMessage.Add("monthNum", mymonthNum);
                myMessage.Add("monthFinishNum", mymonthFinishNum);
                myMessage.Add("unfinishInstallNum", myunfinishInstallNum);
                myMessage.Add("unfinishRepairNum", myunfinishRepairNum);
                myMessage.Add("unfinishMaintainNum", myunfinishMaintainNum);
                myMessage.Add("unfinishSendNum", myunfinishSendNum);
                myMessage.Add("dayVisit", mydayVisit);
                myMessage.Add("monthVisit", mymonthVisit);
                myMessage.Add("unVisit", myunVisit);
                myMessage.Add("dayNdayOutStockMoneyum", mydayNdayOutStockMoneyum);
                myMessage.Add("monthOutStockMoney", mymonthOutStockMoney);
                myMessage.Add("daySaleMoney", mydaySaleMoney);
                myMessage.Add("monthSaleMoney", mymonthSaleMoney);
                myMessage.Add("Unsettled", myUnsettled);
                myMessage.Add("settled", mysettled);
                // Every value is serialized through JsonAllStringConvert before it is sent with
                // the success message.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(myMessage), "操作成功", context);
            }
            else
            {
                // Sent with status code "0" and HTTP 405 when no usable worker or user identity
                // was resolved.
                APIUtility.AjaxFail("0", "用户信息有误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }

        }
    }
}
