using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The technicians' stock with the material names (view view_warehouseStock).</summary>
    public class view_warehouseStockService : ServiceBase
    {
    }
}
