

namespace Bralera.Models
{
    /// <summary>A material line of OrderListVM: the material, its price and the number to use.</summary>
    public class UserFeeObject
    {
        public string MaterialCode { get; set; }
        public string FactoryCode { get; set; }
        public decimal? SalePrice { get; set; }
        public int Num { get; set; }
        public string FeeItemName { get; set; }
        public string FeeNum { get; set; }
    }
}
