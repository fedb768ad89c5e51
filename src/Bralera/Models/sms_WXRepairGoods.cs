using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Rows of table sms_WXRepairGoods.</summary>
    public class sms_WXRepairGoodsService : ServiceBase
    {
    }
}
