using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>An after-sales work order (table sms_WorkOrder).</summary>
    public class sms_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string ServiceType { get; set; }
        public string RepairType { get; set; }
    }

    public class sms_WorkOrderService : ServiceBase<sms_WorkOrder>
    {
    }
}
