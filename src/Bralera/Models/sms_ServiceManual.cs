/*
 * Holds a repair guide's fields, one property per column, and declares a service typed on it that
 * adds no members beyond its ServiceBase.
 */
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A repair guide for technicians (table sms_ServiceManual).</summary>
    public class sms_ServiceManual
    {
        public string ManualCode { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Category { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string ModelName { get; set; }
        public string ConsumerBrand { get; set; }
        public string CustomClass { get; set; }
        public string Organize { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    /// <summary>
    /// Empty body, so every operation on manuals is whatever ServiceBase&lt;sms_ServiceManual&gt;
    /// supplies.
    /// </summary>
    public class sms_ServiceManualService : ServiceBase<sms_ServiceManual>
    {
    }
}
