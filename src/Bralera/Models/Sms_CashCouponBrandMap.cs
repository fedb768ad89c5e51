using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The brands a coupon rule applies to (table Sms_CashCouponBrandMap).</summary>
    public class Sms_CashCouponBrandMapService : ServiceBase
    {
    }
}
