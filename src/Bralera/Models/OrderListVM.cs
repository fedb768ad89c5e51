

namespace Bralera.Models
{
    /// <summary>A material line of UserFeeObject.</summary>
    public class OrderListVM
    {
        public string MaterialCode { get; set; }
        public string FactoryCode { get; set; }
        public decimal? SalePrice { get; set; }
        public int Num { get; set; }
    }
}
