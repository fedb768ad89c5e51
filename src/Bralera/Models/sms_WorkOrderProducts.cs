using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The products (devices) of a work order (table sms_WorkOrderProducts).</summary>
    public class sms_WorkOrderProducts
    {
        public string BillNo { get; set; }
        public string Model { get; set; }
    }

    public class sms_WorkOrderProductsService : ServiceBase<sms_WorkOrderProducts>
    {
    }
}
