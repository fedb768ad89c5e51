using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Rows of table sms_WorkOrderInvoice.</summary>
    public class sms_WorkOrderInvoiceService : ServiceBase
    {
    }
}
