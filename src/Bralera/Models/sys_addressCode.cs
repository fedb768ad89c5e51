using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Province, city and district codes (table sys_addressCode).</summary>
    public class sys_addressCodeService : ServiceBase
    {
    }
}
