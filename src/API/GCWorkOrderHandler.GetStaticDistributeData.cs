/*
 * Builds per-worker counts of work orders that the requesting user assigned during the current
 * day, week or month, and returns them as a JSON array. The flagtime request value picks a period
 * filter, which is added as raw SQL to a grouped count query over gc_WorkOrder. Each distinct
 * WorkerCode in the result then has its name looked up in sms_worker. Its per-status counts are
 * summed into four buckets, and the array is built by string concatenation before being passed to
 * AjaxSuccess.
 */
using Bralera.Core;
using Bralera.Models;
using System.Linq;

namespace Bralera.Web.WebAPI.API
{
    public partial class GCWorkOrderHandler : BaseHandler
    {
        protected void GetStaticDistributeData(Bralera.Models.SecureWorker user, System.Web.HttpContext context)
        {

            string AssignCode = user.WorkerCode;
            // A missing flagtime defaults to "0", which selects orders assigned today.
            string flagtime = context.Request["flagtime"] ?? "0";
            string datetime = string.Empty;
            if (flagtime == "0")
            {
                // DateDiff counts date boundaries crossed, so 0 means AssignTime is on the same
                // calendar day as the server's getdate(), not within the last 24 hours; week and
                // month work the same way.
                datetime = "DateDiff(dd,AssignTime,getdate())=0 ";
            }
            if (flagtime == "1")
            {
                datetime = "datediff(week,AssignTime,getdate())=0 ";
            }
            if (flagtime == "2")
            {
                datetime = "datediff(month,AssignTime,getdate())=0 ";
            }
            //获取员工派单次数 ，员工派单数量（）
            ParamQuery param = ParamQuery.Instance()
                                   .Select(" COUNT(*) as WorkCount, Status, WorkerCode")
                                   .From(" [dbo].[gc_WorkOrder] ")
                                   .AndWhere("AssignTime ", datetime, Cp.SQL)
                                   .AndWhere("Assigner ", AssignCode)
                                   .AndWhere("WorkerCode", "WorkerCode <> '' and WorkerCode is not null", Cp.SQL)
                                   .GroupBy("WorkerCode ,Status");

            // Each row holds one count per WorkerCode and Status pair, so a worker with orders in
            // three statuses produces three rows.
            var source = new gc_WorkOrderService().GetDynamicList(param);
            //查看有多少不同的派发人
            var source1 = source.Select(p => p.WorkerCode).ToList();
            // Distinct keeps the order in which workers first appear in the rows, which sets the
            // order of the output array.
            var workerCodes = source1.Distinct().ToList();
            string json = string.Empty;
            if (workerCodes.Count > 0)
            {
                for (int i = 0; i < workerCodes.Count; i++)
                {
                    string telnumber = workerCodes[i];
                    // The name lookup runs as a separate query for every worker.
                    string Name = new sms_workerService().GetField<string>(
                        ParamQuery.Instance().Select("WorkerName").From("sms_worker ").AndWhere("WorkerCode", telnumber));

                    var workerRows = source.Where(p => p.WorkerCode == telnumber).ToList();

                    // Status holds the code as a string, so each code is compared as a string.
                    var inHandCount = workerRows
                        .Where(p => p.Status == "613" || p.Status == "731" || p.Status == "608").Sum(p => p.WorkCount);
                    var finishedCount = workerRows.Where(p => p.Status == "616" || p.Status == "617" || p.Status == "793" || p.Status == "618" || p.Status == "786").Sum(p => p.WorkCount);

                    var refusedOrBackCount=workerRows.Where(p => p.Status == "1596" || p.Status == "713").Sum(p => p.WorkCount);
                    var suspendedCount = workerRows.Where(p => p.Status == "614").Sum(p => p.WorkCount);
                    // The data array order is fixed for the client: finishedCount,
                    // inHandCount, refusedOrBackCount, suspendedCount. This differs from the order the
                    // sums are computed in. A status outside all four sets is not counted.
                    json += "{\"Name\": \"" + Name + "\"," +
                        "\"tel\": \"" + telnumber + "\"," +
                        "\"data\":[" + finishedCount.ToString()+"," + inHandCount.ToString()+ "," + refusedOrBackCount.ToString()+ "," + suspendedCount.ToString()+ "]}" + ",";
                }
            }
            // The trailing comma is trimmed here; when no worker matched, the payload is "[]".
            Bralera.Utils.APIUtility.AjaxSuccess("[" + json.TrimEnd(',') + "]", "操作成功！", context);
        }
    }
}
