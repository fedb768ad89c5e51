using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The areas an organize's account serves (table sys_userProvinceMap).</summary>
    public class sys_userProvinceMapService : ServiceBase
    {
    }
}
