namespace Bralera.Models
{
    /// <summary>A sales order pushed by the Kingdee ERP (JSON body with the partner key).</summary>
    public class sms_SaleOrder
    {
        public string key { get; set; }
    }
}
