using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The points ledger of consumers (table sms_ConsumerIntegralHistory).</summary>
    public class sms_ConsumerIntegralHistoryService : ServiceBase
    {
    }
}
