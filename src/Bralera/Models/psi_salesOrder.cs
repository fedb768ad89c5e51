using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A sales order (table psi_salesOrder).</summary>
    public class psi_salesOrder
    {
        public string BillNo { get; set; }
        public string WorkOrderID { get; set; }
        public decimal? TotalMoney { get; set; }
    }

    public class psi_salesOrderService : ServiceBase<psi_salesOrder>
    {
    }
}
