using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which organizes a system user works for (table sys_userOrganizeMap).</summary>
    public class sys_userOrganizeMapService : ServiceBase
    {
    }
}
