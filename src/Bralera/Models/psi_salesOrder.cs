using System.Collections.Generic;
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
        /// <summary>Books the ERP's refunds on the sales orders (RefundMoney); the orders changed.</summary>
        public int Refund(List<psi_SalesRefundKingdee> refunds)
        {
            var rows = 0;
            using (var db = Db.Context())
                foreach (var refund in refunds)
                    rows += db.Sql("update psi_salesOrder set RefundMoney=isnull(RefundMoney,0)+@1 where BillNo=@0", refund.BillNo, refund.RefundMoney).Execute();
            return rows;
        }

    }
}
