using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which packages (BillNo) go with which main products (GoodNo) (table sms_PackageGoods).</summary>
    public class sms_PackageGoodsService : ServiceBase
    {
    }
}
