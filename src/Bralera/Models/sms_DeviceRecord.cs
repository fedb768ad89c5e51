using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A device installed at a consumer (table sms_DeviceRecord).</summary>
    public class sms_DeviceRecord
    {
        public string DeviceNo { get; set; }
    }

    public class sms_DeviceRecordService : ServiceBase<sms_DeviceRecord>
    {
    }
}
