using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A technician as the app signs him in (view View_WorkerLogin over sms_worker and his service
    /// point in sys_organize). WorkerType, PointContactEndTime and leftDay are filled in at sign-in.
    /// </summary>
    public class View_WorkerLogin
    {
        public string WorkerCode { get; set; }
        public string WorkerNo { get; set; }
        public string WorkerName { get; set; }
        public string Mobile { get; set; }
        public string Password { get; set; }
        public string Pic { get; set; }
        public string WXNumber { get; set; }
        /// <summary>The code of his service point.</summary>
        public string OrganizeCode { get; set; }
        public string OrganizeName { get; set; }
        public bool IsStationLeader { get; set; }
        public string WorkerType { get; set; }
        /// <summary>When the service point's contract ends.</summary>
        public DateTime? PointContactEndTime { get; set; }
        /// <summary>Days left on that contract; -1 when there is none.</summary>
        public int leftDay { get; set; }
    }

    public class View_WorkerLoginService : ServiceBase<View_WorkerLogin>
    {
    }
}
