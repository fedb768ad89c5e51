using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer's device (table sms_DeviceRecord); LastSecurityTime is the end of its extended warranty.</summary>
    public class sms_DeviceRecord
    {
        public string DeviceNo { get; set; }
        public string ConsumerID { get; set; }
        public string ProductCode { get; set; }
        public string Model { get; set; }
        public DateTime? BuyDate { get; set; }
        public DateTime? LastSecurityTime { get; set; }
    }

    public class sms_DeviceRecordService : ServiceBase<sms_DeviceRecord>
    {
    }
}
