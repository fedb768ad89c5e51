using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A line of a return notice (table wsi_badReturnGoods).</summary>
    public class wsi_badReturnGoods
    {
        public string RowId { get; set; }
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public int? Num { get; set; }
        public string MaterialGroup { get; set; }
        public string ManagementStyle { get; set; }
        public string Unit { get; set; }
        public decimal? UnitPrice { get; set; }
        public string SerialNum { get; set; }
    }

    public class wsi_badReturnGoodsService : ServiceBase<wsi_badReturnGoods>
    {
    }
}
