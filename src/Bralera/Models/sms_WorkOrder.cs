using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Work orders (table sms_WorkOrder).</summary>
    public class sms_WorkOrderService : ServiceBase
    {
        /// <summary>Adds a line to a work order's history (table sms_serviceLog), as gc_WorkOrderService does.</summary>
        public int InsertWorkOrderLog(string workOrderId, string remark, string serviceStatus, string operaterCode, string organize, string operateType)
        {
            return new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, serviceStatus, operaterCode, organize, operateType);
        }
    }
}
