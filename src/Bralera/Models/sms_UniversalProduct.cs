using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A material (BillNo) that serves in more than one product (table sms_UniversalProduct).</summary>
    public class sms_UniversalProduct
    {
        public string RowId { get; set; }
        public string BillNo { get; set; }
    }

    public class sms_UniversalProductService : ServiceBase<sms_UniversalProduct>
    {
    }
}
