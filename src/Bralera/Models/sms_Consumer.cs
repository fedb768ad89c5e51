using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer (table sms_Consumer) with his loyalty points.</summary>
    public class sms_Consumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Tel { get; set; }
        public int ConsumerIntegral { get; set; }
    }

    public class sms_ConsumerService : ServiceBase<sms_Consumer>
    {
        /// <summary>The key other systems send with points changes (sys_config IntegralKey); null when not set.</summary>
        public string GetIntegralKey()
        {
            using (var db = Db.Context())
                return db.Sql("select SettingValue from sys_config where SettingCode=@0", "IntegralKey").QuerySingle<string>();
        }

        /// <summary>
        /// Gives a consumer a coupon: a row of sms_ClientCashCouponList valid for months months from
        /// now; amounts that are no number stay empty. The rows written.
        /// </summary>
        public int AddCashCouponUtil(string cashCouponID, string cashCouponName, string clientID, string state, int months, string openID,
            string cashCouponMoney, string clientMobile, string couponCode, string useToMoney, string dealCode, string consumerID)
        {
            return new sms_ClientCashCouponListService().Insert(ParamInsert.Instance()
                .Column("CashCouponID", cashCouponID)
                .Column("CashCouponName", cashCouponName)
                .Column("ClientID", clientID)
                .Column("State", state)
                .Column("EndDate", DateTime.Now.AddMonths(months))
                .Column("OpenID", openID)
                .Column("CashCouponMoney", Amount(cashCouponMoney))
                .Column("ClientMobile", clientMobile)
                .Column("CouponCode", couponCode)
                .Column("UseToMoney", Amount(useToMoney))
                .Column("DealCode", dealCode)
                .Column("ConsumerID", consumerID)
                .Column("CreateDate", DateTime.Now));
        }

        private static decimal? Amount(string text)
        {
            return decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null;
        }
    }
}
