using System.Collections.Generic;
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
        /// <summary>Takes the ERP's refunds of prepaid money off the consumers' balances (AmountLess); the balances changed.</summary>
        public int Refund(List<psi_SalesRefundKingdee> refunds)
        {
            var rows = 0;
            using (var db = Db.Context())
                foreach (var refund in refunds)
                    rows += db.Sql("update sms_ConsumerPrestoreMap set AmountLess=isnull(AmountLess,0)-@1 where ConsumerID=@0", refund.ConsumerID, refund.RefundMoney).Execute();
            return rows;
        }

    }
}
