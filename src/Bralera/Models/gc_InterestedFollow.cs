using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Follow-ups planned with interested consumers (table gc_InterestedFollow).</summary>
    public class gc_InterestedFollowService : ServiceBase
    {
    }
}
