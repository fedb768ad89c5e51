using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// Maintenance plans: the devices due for maintenance are logged in sms_maintainLog
    /// (ReviewStatus 621 while the follow-up is pending, 620 once done); each follow-up is a row
    /// of sms_ReviewLog.
    /// </summary>
    public class sms_MaintainPlanService : ServiceBase
    {
        public const string PendingStatus = "621";
        public const string DoneStatus = "620";

        /// <summary>
        /// Records the result (a code) of the follow-up of the device's pending maintenance: a review
        /// row, and the maintenance log leaves the pending state. 1 when recorded, 0 when the device
        /// has no pending maintenance.
        /// </summary>
        public int PendingLogAudit(string deviceNo, string remark, string status, string person)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var logId = db.Sql("select top 1 ID from sms_maintainLog where DeviceNo=@0 and ReviewStatus=@1 order by NextMaintainTime", deviceNo, PendingStatus).QuerySingle<int?>();
                if (logId == null)
                    return 0;
                var now = DateTime.Now;
                db.Sql("insert into sms_ReviewLog (ReviewLogId,MaintainLogId,DeviceNo,ReviewResult,Remark,ReviewPerson,ReviewData,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@6)",
                    Guid.NewGuid().ToString(), logId, deviceNo, status, remark, person, now).Execute();
                db.Sql("update sms_maintainLog set ReviewStatus=@0,ReviewResult=@1,ReviewPerson=@2,ReviewDate=@3 where ID=@4",
                    DoneStatus, status, person, now.ToString("yyyy-MM-dd HH:mm:ss"), logId).Execute();
                db.Commit();
                return 1;
            }
        }
    }
}
