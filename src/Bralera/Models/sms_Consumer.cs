using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A consumer (table sms_Consumer). Province, City and Town hold sys_addressCode ids;
    /// MicroOpenID the mini-program openids (comma-separated).
    /// </summary>
    public class sms_Consumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string WeiXinBindMobile { get; set; }
        public string MicroOpenID { get; set; }
        public string Type { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        public string DetailAddress { get; set; }
    }

    public class sms_ConsumerService : ServiceBase<sms_Consumer>
    {
    }
}
