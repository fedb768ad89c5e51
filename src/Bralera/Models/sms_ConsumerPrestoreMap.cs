using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer's pre-deposit balance (table sms_ConsumerPrestoreMap).</summary>
    public class sms_ConsumerPrestoreMap
    {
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
