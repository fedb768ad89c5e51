using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Stock movements of the technicians' warehouses (table wsi_warehouseStockHistory).</summary>
    public class wsi_warehouseStockHistoryService : ServiceBase
    {
    }
}
