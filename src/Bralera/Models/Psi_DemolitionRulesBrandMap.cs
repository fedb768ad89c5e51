using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The brands an instant-rebate rule applies to (table Psi_DemolitionRulesBrandMap).</summary>
    public class Psi_DemolitionRulesBrandMapService : ServiceBase
    {
    }
}
