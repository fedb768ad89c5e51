using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The warehouses a system user manages (table sys_userWarehouseMap).</summary>
    public class sys_userWarehouseMapService : ServiceBase
    {
    }
}
