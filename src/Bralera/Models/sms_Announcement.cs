using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Announcements and customer-service notices to technicians and agents (table sms_Announcement).</summary>
    public class sms_AnnouncementService : ServiceBase
    {
        /// <summary>The number of announcements the query's conditions match.</summary>
        public int CountAnnouncement(ParamQuery query)
        {
            return GetField<int>(query.Select("count(*)"));
        }
    }
}
