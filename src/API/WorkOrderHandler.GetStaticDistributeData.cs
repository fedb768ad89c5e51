/*
 * Builds per-worker work order totals for orders the calling user assigned in the current day,
 * week or month, and returns them as a JSON array through APIUtility.AjaxSuccess. A single grouped
 * query counts orders by worker, status and pending worker. The rows are then split by distinct
 * worker, each worker's name is looked up separately, and the status codes are summed into four
 * positional totals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        protected void GetStaticDistributeData(SecureWorker user, HttpContext context)
        {
            string assigner = user.WorkerCode;
            // A missing flagtime falls back to "0", the same-day window; "1" and "2" compare
            // against the current week and month of getdate() on the database server.
            string flagtime = context.Request["flagtime"] ?? "0";
            string condtime = string.Empty;
            if (flagtime == "0")
            {
                condtime = "DateDiff(dd,AssignTime,getdate())=0 ";
            }
            if (flagtime == "1")
            {
                condtime = "datediff(week,AssignTime,getdate())=0 ";
            }
            if (flagtime == "2")
            {
                condtime = "datediff(month,AssignTime,getdate())=0 ";
            }
            // Grouping by worker, status and PendingWorkerID can give one worker several rows with
            // the same status, so the totals below sum WorkCount rather than reading a single row.
            var query = ParamQuery.Instance()
                .Select(" COUNT(*) as WorkCount, Status, workerid,PendingWorkerID ")
                .From(" [dbo].[sms_WorkOrder] ")
                .AndWhere("assigntime ", condtime, Cp.SQL)
                .AndWhere("assigner ", assigner)
                .AndWhere("workerid", "workerid <> '' and workerid is not null", Cp.SQL)
                .GroupBy("workerid ,Status,PendingWorkerID");

            // 查询动态列表
            var woService = new sms_WorkOrderService();
            List<dynamic> list = woService.GetDynamicList(query);
            // 使用LINQ进行分组和筛选
            var workerids = list.Select(p => p.workerid).ToList();
            // Distinct keeps first-seen order, so workers appear in the output in query row order.
            var uniqueworkerids = workerids.Distinct().ToList();
            string dataJSON = string.Empty;
            if (uniqueworkerids.Count > 0)
            {
                for (int i = 0; i < uniqueworkerids.Count; i++)
                {
                    string telnumber = uniqueworkerids[i];
                    // The worker id is matched against WorkerCode, with one lookup per distinct
                    // worker.
                    string workername = new sms_workerService().GetField<string>(ParamQuery.Instance().Select("WorkerName").From("sms_worker ").AndWhere("WorkerCode", telnumber));
                    var groupedData = list.Where(p => p.workerid == telnumber).ToList();

                    // Output order in "data" is finished, in hand, refused or sent back, shared, not the
                    // order these totals are declared; clients read by position.
                    int inHandCount =
                        groupedData.Where(p => p.Status == "613" || p.Status == "731")
                            .Sum(p => (int)p.WorkCount);

                    // For example, rows (616, 3) and (790, 2) give finishedCount 5; a status
                    // absent from every list is counted nowhere.
                    int finishedCount =
                        groupedData.Where(p => p.Status == "616" || p.Status == "617" || p.Status == "793" || p.Status == "790" || p.Status == "786")
                            .Sum(p => (int)p.WorkCount);

                    int refusedOrBackCount =
                        groupedData.Where(p => p.Status == "1596" || p.Status == "713")
                            .Sum(p => (int)p.WorkCount);

                    // A 614 row counts only when a pending worker is set.
                    int sharedCount =
                        groupedData.Where(p => p.Status == "614" && (p.PendingWorkerID != null && p.PendingWorkerID != ""))
                            .Sum(p => (int)p.WorkCount);

                    // 构建JSON格式的数据
                    dataJSON += "{\"Name\": \"" + workername + "\",\"tel\": \"" + telnumber + "\",\"data\":[" +
                                finishedCount + "," +
                                inHandCount + "," +
                                refusedOrBackCount + "," +
                                sharedCount + "]},";
                }

            }
            // TrimEnd drops the last separator; with no workers the payload is "[]".
            APIUtility.AjaxSuccess("[" + dataJSON.TrimEnd(',') + "]", "操作成功！", context);
        }
    }
}
