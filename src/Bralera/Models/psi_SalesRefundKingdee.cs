

namespace Bralera.Models
{
    /// <summary>A sales refund line pushed by the Kingdee ERP.</summary>
    public class psi_SalesRefundKingdee
    {
        public string BillNo { get; set; }
        public int FEntryID { get; set; }
        public decimal RefundQty { get; set; }
        public decimal RefundMoney { get; set; }
        public string ConsumerID { get; set; }
    }
}
