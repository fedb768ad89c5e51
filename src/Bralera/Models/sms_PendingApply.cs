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
        /// <summary>
        /// Keeps the application and puts the order in the status it waits in (status, with the
        /// order's pending fields when suspended); -1 when the order is in that status (or sent
        /// back) already, else the rows written.
        /// </summary>
        private int Create(string workOrderId, string workerCode, string reason, string remark, string type, string status)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var current = db.Sql("select Status from sms_WorkOrder where WorkOrderID=@0", workOrderId).QuerySingle<string>();
                if (current == status || current == "789")
                    return -1;
                var now = DateTime.Now;
                var rows = db.Sql("insert into sms_PendingApply (WorkOrderID,ApplyType,WorkerCode,Reason,Remark,ApproveState,ApplyDate) values (@0,@1,@2,@3,@4,@5,@6)",
                    workOrderId, type, workerCode, reason, remark, "0", now).Execute();
                if (type == "Pending")
                    db.Sql("update sms_WorkOrder set Status=@0,PendingType=@1,PendingDate=@2,PendingApplyDate=@2,PendingApplyRemark=@3 where WorkOrderID=@4",
                        status, reason, now, remark, workOrderId).Execute();
                else
                    db.Sql("update sms_WorkOrder set Status=@0 where WorkOrderID=@1", status, workOrderId).Execute();
                db.Commit();
                return rows;
            }
        }

        /// <summary>An application to suspend the order; the rows written.</summary>
        public int CreateApply(string workOrderId, string workerCode, string reason, string remark)
        {
            return Create(workOrderId, workerCode, reason, remark, "Pending", ((int)Status.OrderHanging).ToString());
        }

        /// <summary>An application to send the order back; the rows written.</summary>
        public int CreateBack(string workOrderId, string workerCode, string reason, string remark)
        {
            return Create(workOrderId, workerCode, reason, remark, "Back", Bralera.Core.Core.CommonString.BACKING_SERVICE_STATUS);
        }
    }
}
