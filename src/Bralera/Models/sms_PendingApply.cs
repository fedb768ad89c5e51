using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Technicians' applications to suspend or send back a work order (table sms_PendingApply).</summary>
    public class sms_PendingApplyService : ServiceBase
    {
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
