using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Residential communities, by town (table sys_Community).</summary>
    public class sys_CommunityService : ServiceBase
    {
    }
}
