using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer's prepaid balance (table sms_ConsumerPrestoreMap).</summary>
    public class sms_ConsumerPrestoreMap
    {
        public string ConsumerID { get; set; }
        public decimal? AmountLess { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string ConsumerID = "ConsumerID";
        }
    }

    public class sms_ConsumerPrestoreMapService : ServiceBase<sms_ConsumerPrestoreMap>
    {
    }
}
