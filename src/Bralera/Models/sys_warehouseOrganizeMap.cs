using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The warehouse of an organize (table sys_warehouseOrganizeMap).</summary>
    public class sys_warehouseOrganizeMap
    {
        public string WarehouseCode { get; set; }
        public string OrganizeCode { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string OrganizeCode = "OrganizeCode";
        }
    }

    /// <summary>Which organize a warehouse belongs to (table sys_warehouseOrganizeMap).</summary>
    public class sys_warehouseOrganizeMapService : ServiceBase<sys_warehouseOrganizeMap>
    {
    }
}
