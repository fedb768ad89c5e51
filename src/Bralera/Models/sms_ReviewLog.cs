using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Follow-ups of devices due for maintenance (table sms_ReviewLog).</summary>
    public class sms_ReviewLogService : ServiceBase
    {
        /// <summary>
        /// A consumer books the maintenance of the log maintainId with the technician workerId for
        /// date: a follow-up row (remark, the consumer's text, the order number) and the log takes the
        /// booked time and leaves the pending state. The new follow-up's id; throws when the log is
        /// unknown or date is no date.
        /// </summary>
        public string SubmitMaintainReservation(string maintainId, string workerId, string remark, string date, string textarea, string orderUnid)
        {
            var booked = Convert.ToDateTime(date);
            using (var db = Db.Context().UseTransaction(true))
            {
                var deviceNo = db.Sql("select DeviceNo from sms_maintainLog where ID=@0", maintainId ?? "").QuerySingle<string>();
                if (deviceNo == null)
                    throw new ArgumentException("保养记录不存在");
                var id = Guid.NewGuid().ToString();
                var now = DateTime.Now;
                db.Sql("insert into sms_ReviewLog (ReviewLogId,MaintainLogId,DeviceNo,Remark,Reason,ReviewPerson,ReviewData,WakeUpDate,OrderNumber,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@6)",
                    id, maintainId, deviceNo, remark, textarea, workerId, now, booked, orderUnid).Execute();
                db.Sql("update sms_maintainLog set PreparationTime=@0,ReviewStatus=@1,ReviewPerson=@2,ReviewDate=@3 where ID=@4",
                    booked, sms_MaintainPlanService.DoneStatus, workerId, now.ToString("yyyy-MM-dd HH:mm:ss"), maintainId).Execute();
                db.Commit();
                return id;
            }
        }
    }
}
