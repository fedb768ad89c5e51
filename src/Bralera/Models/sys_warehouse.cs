using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A warehouse; a dealer's hangs under his upper dealer's by ParentCode (table sys_warehouse).</summary>
    public class sys_warehouse
    {
        public string WarehouseCode { get; set; }
        public string WarehouseName { get; set; }
        public string ParentCode { get; set; }
        public string OrganizeCode { get; set; }
        public bool? IsEnable { get; set; }
    }

    /// <summary>Warehouses; a technician's own has his code as WarehouseCode and his credit limit in MoneyLimited (table sys_warehouse).</summary>
    public class sys_warehouseService : ServiceBase<sys_warehouse>
    {
    }
}
