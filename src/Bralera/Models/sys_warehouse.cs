using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Warehouses; a technician's own has his code as WarehouseCode and his credit limit in MoneyLimited (table sys_warehouse).</summary>
    public class sys_warehouseService : ServiceBase
    {
    }
}
