using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// The control board of an IoT device (table sms_DeviceIOTBoard), by its cloud code DeviceID:
    /// its state here, when it was activated for which service point (NetPoint), and the device
    /// record (DeviceNo), product and consumer it serves.
    /// </summary>
    public class sms_DeviceIOTBoard
    {
        public string DeviceID { get; set; }
        public string DeviceStatus { get; set; }
        public string ActivateStatus { get; set; }
        public DateTime? ActivateDate { get; set; }
        public string DeviceNickName { get; set; }
        public string DeviceMode { get; set; }
        public string NetPoint { get; set; }
        public string DeviceNo { get; set; }
        public string MaterialCode { get; set; }
        public string ConsumerID { get; set; }
    }

    public class sms_DeviceIOTBoardService : ServiceBase<sms_DeviceIOTBoard>
    {
    }
}
