using Bralera.Core;
using System;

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
        public decimal? CashCouponMoney { get; set; }
        public decimal? UseToMoney { get; set; }
        public string CashCouponName { get; set; }
        public string CouponCode { get; set; }
        public int? State { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class sms_ClientCashCouponListService : ServiceBase<sms_ClientCashCouponList>
    {
    }
}
