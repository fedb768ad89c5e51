/*
 * Models the consumer points-history table. The entity exposes only ID as a property, and its
 * nested class holds column-name constants for building queries. The service adds nothing beyond
 * its typed base.
 */
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A change of a consumer's points (table sms_ConsumerIntegralHistory); InAcc is the ConsumerID.</summary>
    public class sms_ConsumerIntegralHistory
    {
        public int ID { get; set; }
        /// <summary>Column names.</summary>
        public static class _
        {
            public const string ClientMobile = "ClientMobile";
            public const string Type = "Type";
            public const string NowIntegral = "NowIntegral";
            public const string OpenID = "OpenID";
            public const string DoJiFen = "DoJiFen";
            public const string Description = "Description";
            public const string Intime = "Intime";
            public const string DeleteFlag = "DeleteFlag";
            public const string InAcc = "InAcc";
            public const string Calculate = "Calculate";
        }
    }

    /// <summary>
    /// All of this service's data access comes from ServiceBase, typed by the history model.
    /// </summary>
    public class sms_ConsumerIntegralHistoryService : ServiceBase<sms_ConsumerIntegralHistory>
    {
    }
}
