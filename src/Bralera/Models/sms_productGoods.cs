using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The goods a package holds (table sms_productGoods: BillNo is the package's MaterialCode).</summary>
    public class sms_productGoodsService : ServiceBase
    {
    }
}
