namespace Bralera.Models
{
    /// <summary>An item line of a Kingdee ERP document (FEntryID = the line's id in the ERP).</summary>
    public class ProductEntity
    {
        public int FEntryID { get; set; }
        public string FMATERIALID { get; set; }
        public int FQty { get; set; }
        public string F_wzrj_IMEI { get; set; }
    }
}
