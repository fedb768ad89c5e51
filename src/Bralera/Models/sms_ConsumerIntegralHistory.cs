using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A change of a consumer's points (table sms_ConsumerIntegralHistory); InAcc is the ConsumerID.</summary>
    public class sms_ConsumerIntegralHistory
    {
        public int ID { get; set; }
    }

    public class sms_ConsumerIntegralHistoryService : ServiceBase<sms_ConsumerIntegralHistory>
    {
    }
}
