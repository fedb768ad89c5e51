using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The finish code sent to the consumer for a work order (table sms_WorkOrderFinishCode).</summary>
    public class sms_WorkOrderFinishCode
    {
        public string WorkOrderID { get; set; }
        public string FinishCode { get; set; }
        public string Status { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string WorkOrderID = "WorkOrderID";
        }
    }

    public class sms_WorkOrderFinishCodeService : ServiceBase<sms_WorkOrderFinishCode>
    {
    }
}
