using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which repair guide a technician has read (table sms_WorkerReadServiceManual).</summary>
    public class sms_WorkerReadServiceManual
    {
        public string ReadGuid { get; set; }
        public string WorkerCode { get; set; }
    }

    public class sms_WorkerReadServiceManualService : ServiceBase<sms_WorkerReadServiceManual>
    {
    }
}
