using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Customer-service notices (table sms_Announcement).</summary>
    public class sms_AnnouncementService : ServiceBase
    {
    }
}
