using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A middle number of the virtual-number platform and how many bindings it carries (table sms_VirtualMobile).</summary>
    public class sms_VirtualMobile
    {
        public string mobile { get; set; }
        public int bindcounts { get; set; }
    }

    public class sms_VirtualMobileService : ServiceBase<sms_VirtualMobile>
    {
    }
}
