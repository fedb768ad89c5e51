using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A payment made to a dealer for his withdrawals (table sms_AgentWithDrawPay).</summary>
    public class sms_AgentWithDrawPayService : ServiceBase
    {
    }
}
