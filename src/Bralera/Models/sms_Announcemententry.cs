using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>What users say of an announcement (useful or not, comments) (table sms_Announcemententry).</summary>
    public class sms_AnnouncemententryService : ServiceBase
    {
    }
}
