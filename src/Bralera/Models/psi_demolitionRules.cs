using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Instant-rebate rules (table psi_demolitionRules).</summary>
    public class psi_demolitionRulesService : ServiceBase
    {
    }
}
