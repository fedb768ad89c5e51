using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The repair types a coupon rule applies to (table Sms_CashCouponRepairTypeMap).</summary>
    public class Sms_CashCouponRepairTypeMapService : ServiceBase
    {
    }
}
