using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The repair types an instant-rebate rule applies to (table Psi_DemolitionRulesRepairTypeMap).</summary>
    public class Psi_DemolitionRulesRepairTypeMapService : ServiceBase
    {
    }
}
