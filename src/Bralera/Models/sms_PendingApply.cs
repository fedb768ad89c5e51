using System;
using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Models
{
    /// <summary>Technicians' applications on work orders (table sms_PendingApply).</summary>
    public class sms_PendingApplyService : ServiceBase
    {
        /// <summary>
        /// The technician applies to send a project order back: the application is kept and the
        /// order waits for it (ReturnAppr). 1 when applied, -1 when the order is already sent back
        /// or waiting for it, 0 when the order is unknown.
        /// </summary>
        public int GCCreateBack(string workOrderId, string workerCode, string reason, string remark)
        {
            var applied = ((int)SystemCodes.WorkOrderStatus.ReturnAppr).ToString();
            using (var db = Db.Context().UseTransaction(true))
            {
                var order = db.Sql("select Status from gc_WorkOrder where WorkOrderID=@0 and Deleted=0", workOrderId).QuerySingle();
                if (order == null)
                    return 0;
                if (order.Status == applied || order.Status == WorkOrderStatus.BACK.ToString())
                    return -1;
                db.Sql("insert into sms_PendingApply (WorkOrderID,ApplyType,WorkerCode,Reason,Remark,ApplyDate) values (@0,@1,@2,@3,@4,@5)",
                    workOrderId, "GCBack", workerCode, reason, remark, DateTime.Now).Execute();
                db.Sql("update gc_WorkOrder set Status=@0,StatusName=@1,UpdatePerson=@2,UpdateDate=@3 where WorkOrderID=@4",
                    applied, "申请退回", workerCode, DateTime.Now, workOrderId).Execute();
                db.Commit();
                return 1;
            }
        }
        private int Create(string workOrderId, string workerCode, string reason, string remark, string type)
        {
            return Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("WorkerCode", workerCode).Column("PendingReason", reason)
                .Column("Remark", remark).Column("ApplyType", type).Column("ApproveState", "0").Column("CreateDate", DateTime.Now));
        }

        /// <summary>An application to suspend the order; the rows written.</summary>
        public int CreateApply(string workOrderId, string workerCode, string reason, string remark)
        {
            return Create(workOrderId, workerCode, reason, remark, "Pending");
        }

        /// <summary>An application to send the order back; the rows written.</summary>
        public int CreateBack(string workOrderId, string workerCode, string reason, string remark)
        {
            return Create(workOrderId, workerCode, reason, remark, "Back");
        }
    }
}
