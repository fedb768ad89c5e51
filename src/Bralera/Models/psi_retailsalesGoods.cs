using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A line of a retail order (table psi_retailsalesGoods): the material GoodNo.</summary>
    public class psi_retailsalesGoods
    {
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public int? Num { get; set; }
        public decimal? SalesPrice { get; set; }
    }

    public class psi_retailsalesGoodsService : ServiceBase<psi_retailsalesGoods>
    {
    }
}
