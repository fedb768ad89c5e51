using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A coupon the mall hands out (table sms_CashCoupon): worth CouponMoney on orders from UseToMoney, valid Months months once claimed.</summary>
    public class sms_CashCouponService : ServiceBase
    {
        /// <summary>A new serial for a claimed coupon (its DealCode): QJ, today as yyyymmdd and a 5-digit sequence.</summary>
        public string GetChargeCode()
        {
            return StoreKeyWithType("QJ", "yyyymmdd", 5, "sms_ClientCashCouponList", "DealCode");
        }
    }
}
