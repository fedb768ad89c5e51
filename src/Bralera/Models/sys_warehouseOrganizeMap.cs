using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which organize a warehouse belongs to (table sys_warehouseOrganizeMap).</summary>
    public class sys_warehouseOrganizeMapService : ServiceBase
    {
    }
}
