using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A work order (table sms_WorkOrder); Status 613 = in service, 616 = finished.</summary>
    public class sms_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string Status { get; set; }
        public string RepairType { get; set; }
    }

    public class sms_WorkOrderService : ServiceBase<sms_WorkOrder>
    {
        /// <summary>Adds a line to a work order's history (table sms_serviceLog), as gc_WorkOrderService does.</summary>
        public int InsertWorkOrderLog(string workOrderId, string remark, string serviceStatus, string operaterCode, string organize, string operateType)
        {
            return new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, serviceStatus, operaterCode, organize, operateType);
        }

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
