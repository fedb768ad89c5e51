using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A province, city, district or street code (table sys_addressCode; pid is the parent's id).</summary>
    public class sys_addressCode
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>Province, city and district codes (table sys_addressCode).</summary>
    public class sys_addressCodeService : ServiceBase<sys_addressCode>
    {
    }
}
