using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer's application for trade-in (Type "1") or extended warranty (Type "2") (table sms_ReplacementWarranty); ServiceStatus "0" while waiting.</summary>
    public class sms_ReplacementWarranty
    {
        public string WorkorderID { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Brand { get; set; }
        public string BarCode { get; set; }
        public string ContactMobile { get; set; }
        public string Mobile { get; set; }
        public string DeviceNo { get; set; }
        public string ServiceStatus { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sms_ReplacementWarrantyService : ServiceBase<sms_ReplacementWarranty>
    {
        /// <summary>True when the contact mobile has no waiting application of this type, so a new one may be made.</summary>
        public bool CheckRepeat(string contactMobile, string type)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("ContactMobile", contactMobile)
                .AndWhere("Type", type).AndWhere("ServiceStatus", "0")) == 0;
        }

        /// <summary>Saves the application; its new ID.</summary>
        public int AddReplacementWarranty(sms_ReplacementWarranty model)
        {
            return Add(model);
        }
    }
}
