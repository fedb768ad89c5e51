using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A service standard (Type "1": a service term under a code and its parent code) or a
    /// warranty policy (Type "2": valid for devices bought between StartDate and EndDate) of a
    /// brand and device category (table sms_ServiceStandard).
    /// </summary>
    public class sms_ServiceStandard
    {
        public int ID { get; set; }
        public string Brand { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string ServiceType { get; set; }
        public string Code { get; set; }
        public string CodeName { get; set; }
        public string CodeParent { get; set; }
        public string CodeParentName { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Fee { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class sms_ServiceStandardService : ServiceBase<sms_ServiceStandard>
    {
    }
}
