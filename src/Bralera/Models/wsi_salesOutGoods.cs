

namespace Bralera.Models
{
    /// <summary>A line of a sales-out order (table wsi_salesOutGoods).</summary>
    public class wsi_salesOutGoods
    {
        public string RowId { get; set; }
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public string ManagementStyle { get; set; }
        public string MaterialGroup { get; set; }
        public string Model { get; set; }
        public decimal Num { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Money { get; set; }
        public string Specifications { get; set; }
        public string Unit { get; set; }
        public int FEntryID { get; set; }
    }
}
