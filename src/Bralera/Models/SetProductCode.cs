

namespace Bralera.Models
{
    /// <summary>A product-code (IMEI) line pushed by the Kingdee ERP.</summary>
    public class SetProductCode
    {
        public int FEntryID { get; set; }
        public string F_calbevo_IMEI { get; set; }
    }
}
