using Bralera.Core;
using System;
using System.Collections.Generic;

namespace Bralera.Models
{

    public class sms_AnnouncementService : ServiceBase<sms_Announcement>
    {
        /// <summary>The number of announcements the query's conditions match.</summary>
        public int CountAnnouncement(ParamQuery query)
        {
            return GetField<int>(query.Select("count(*)"));
        }
        /// <summary>
        /// The company news of the given type (AnnouncementType; "CompanyNews" when none), newest
        /// first, whose title or content holds the keywords when some are given.
        /// </summary>
        public List<dynamic> GetCompanyNews(string keywords, string type)
        {
            var query = ParamQuery.Instance()
                .Select("AnnouncementID,Title,HeadImage,CreatePerson,CreateDate,isnull(VisitNumber,0) as VisitNumber")
                .AndWhere("AnnouncementType", string.IsNullOrEmpty(type) ? "CompanyNews" : type)
                .OrderBy("CreateDate desc");
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("Title", keywords, w => "(Title like " + w.Param("%" + keywords + "%") + " or Content like " + w.Param("%" + keywords + "%") + ")");
            return GetDynamicList(query);
        }
    }
    /// <summary>
    /// An article of the company (table sms_Announcement): news, FAQ, introductions, agreements and
    /// carousel pictures, told apart by AnnouncementType.
    /// </summary>
    public class sms_Announcement
    {
        public string AnnouncementID { get; set; }
        public string AnnouncementType { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string HeadImage { get; set; }
        public string NoticeKeyWords { get; set; }
        public string OrganizeCode { get; set; }
        public int? VisitNumber { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
    }
}
