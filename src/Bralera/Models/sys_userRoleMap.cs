using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The roles of a system user (table sys_userRoleMap).</summary>
    public class sys_userRoleMapService : ServiceBase
    {
    }
}
