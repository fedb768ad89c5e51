using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Announcements and policies shown in the apps (table sms_Announcement).</summary>
    public class sms_AnnouncementService : ServiceBase
    {
    }
}
