using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>Who recommended whom (table sms_ConsumerRecommend): RecommendMobile brought in LogonMobile.</summary>
    public class sms_ConsumerRecommendService : ServiceBase
    {
    }
}
