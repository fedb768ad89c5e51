using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A privacy-number binding made for a work order (table sms_VirtualMobileBind): the technician
    /// (tel_a) and the consumer (tel_b) call each other through the middle number tel_x.
    /// </summary>
    public class sms_VirtualMobileBind
    {
        public int ID { get; set; }
        public string WorkOrderID { get; set; }
        public string bind_id { get; set; }
        public string tel_a { get; set; }
        public string tel_b { get; set; }
        public string tel_x { get; set; }
        public bool isbind { get; set; }
        public string code { get; set; }
        public string msg { get; set; }
        public DateTime? createtime { get; set; }
        public DateTime? expirationtime { get; set; }
    }

    public class sms_VirtualMobileBindService : ServiceBase<sms_VirtualMobileBind>
    {
    }
}
