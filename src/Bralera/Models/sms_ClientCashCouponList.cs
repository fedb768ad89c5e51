using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A cash coupon of a client (table sms_ClientCashCouponList).</summary>
    public class sms_ClientCashCouponList
    {
        public string DealCode { get; set; }
        public string CashCouponMoney { get; set; }
        public string UseToMoney { get; set; }
    }

    public class sms_ClientCashCouponListService : ServiceBase<sms_ClientCashCouponList>
    {
    }
}
