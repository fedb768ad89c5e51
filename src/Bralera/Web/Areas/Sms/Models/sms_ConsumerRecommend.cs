using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>Who recommended whom to sign up (table sms_ConsumerRecommend; PlatType "1" = technician app).</summary>
    public class sms_ConsumerRecommendService : ServiceBase
    {
    }
}
