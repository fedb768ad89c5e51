using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>A material issue pushed by the Kingdee ERP.</summary>
    public class sms_SalesOutKingdee
    {
        public int Fid { get; set; }
        public string FOrderNo { get; set; }
        public string FNote { get; set; }
        public decimal? Money { get; set; }
        public KingdeeNumber F_calbevo_BaseProperty { get; set; }
        public List<ProductEntity> ProductsEntity { get; set; }
    }
}
