using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A change of points (小休币) of a consumer or technician (table sms_ConsumerIntegralHistory; InAcc = whose account).</summary>
    public class sms_ConsumerIntegralHistory
    {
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

    public class sms_ConsumerIntegralHistoryService : ServiceBase
    {
    }
}
