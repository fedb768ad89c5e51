using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>After-sales work orders (table sms_WorkOrder); WorkerID is the technician, Status a sys_code code.</summary>
    public class sms_WorkOrderService : ServiceBase
    {
        /// <summary>The statuses of a finished order: completed, audited, settled.</summary>
        public static readonly string[] FinishedStatuses = { "616", "617", "786", "790", "793", "959" };

        /// <summary>"1" when the status is one of a finished order, else "0".</summary>
        public string IsFinished(string status)
        {
            return FinishedStatuses.Contains(status) ? "1" : "0";
        }

        /// <summary>The number of work orders the query's conditions match.</summary>
        public int CountWorkerOrders(ParamQuery query)
        {
            return GetField<int>(query.Select("count(*)"));
        }
    }
}
