using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A maintenance record of a device awaiting review (table sms_maintainLog).</summary>
    public class sms_maintainLog
    {
        public int ID { get; set; }
    }

    public class sms_maintainLogService : ServiceBase<sms_maintainLog>
    {
    }
}
