using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Fault codes and their reasons per brand and service type, in two levels by ParentCode (table sys_faultReason).</summary>
    public class sys_faultReason
    {
        public string Code { get; set; }
        public string Text { get; set; }
    }

    public class sys_faultReasonService : ServiceBase
    {
    }
}
