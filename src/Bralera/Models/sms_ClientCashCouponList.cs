using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A coupon held by (or, with no ClientMobile, waiting for) a consumer (table
    /// sms_ClientCashCouponList); State "0" while unused.
    /// </summary>
    public class sms_ClientCashCouponList
    {
        public int ID { get; set; }
        public string CashCouponID { get; set; }
        public string DealCode { get; set; }
        public string CashCouponMoney { get; set; }
        public string UseToMoney { get; set; }
    }

    public class sms_ClientCashCouponListService : ServiceBase<sms_ClientCashCouponList>
    {
    }
}
