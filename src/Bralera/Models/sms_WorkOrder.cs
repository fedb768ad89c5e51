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
    }
}
