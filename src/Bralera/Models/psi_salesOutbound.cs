using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Goods the head office sends out for a sale (table psi_salesOutbound); AuditState wait until sent.</summary>
    public class psi_salesOutboundService : ServiceBase
    {
    }
}
