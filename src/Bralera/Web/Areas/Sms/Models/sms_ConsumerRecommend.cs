using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>Who recommended a member: RecommendMobile for LogonMobile (table sms_ConsumerRecommend).</summary>
    public class sms_ConsumerRecommendService : ServiceBase
    {
    }
}
