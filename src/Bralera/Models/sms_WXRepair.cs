using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A repair report a consumer made in WeChat (table sms_WXRepair), with the amount to pay.</summary>
    public class sms_WXRepair
    {
        public string RepairOrder { get; set; }
        public string Mobile { get; set; }
        public string Remark { get; set; }
        public decimal? totalPrice { get; set; }
        public bool? IsPay { get; set; }
        public string PayType { get; set; }
        public DateTime? PayDate { get; set; }
    }

    public class sms_WXRepairService : ServiceBase<sms_WXRepair>
    {
    }
}
