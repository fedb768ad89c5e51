using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A privacy-number binding of a work order's phone (table sms_VirtualMobileBind).</summary>
    public class sms_VirtualMobileBind
    {
        public string WorkOrderID { get; set; }
        public string tel_a { get; set; }
        public string tel_b { get; set; }
        public string tel_x { get; set; }
        public string bind_id { get; set; }
        public string code { get; set; }
        public string msg { get; set; }
        public int? isbind { get; set; }
    }

    public class sms_VirtualMobileBindService : ServiceBase<sms_VirtualMobileBind>
    {
    }
}
