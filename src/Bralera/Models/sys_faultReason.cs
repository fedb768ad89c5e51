using Bralera.Core;

namespace Bralera.Models
{

    public class sys_faultReasonService : ServiceBase<sys_faultReason>
    {
    }
    /// <summary>A fault (phenomenon/reason/handling) of the fault tree (table sys_faultReason).</summary>
    public class sys_faultReason
    {
        public string Code { get; set; }
        public string Text { get; set; }
        public string ParentCode { get; set; }
    }
}
