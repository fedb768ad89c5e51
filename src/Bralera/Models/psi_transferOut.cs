using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A shipment out of a warehouse to a lower dealer's (table psi_transferOut): Warehouse ships,
    /// ReceiveWarehouse gets; SourceBillNo is the application it answers.
    /// </summary>
    public class psi_transferOutService : ServiceBase
    {
    }
}
