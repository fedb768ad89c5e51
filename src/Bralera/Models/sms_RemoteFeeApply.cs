using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Technicians' applications for a remote (distance) fee (table sms_RemoteFeeApply).</summary>
    public class sms_RemoteFeeApplyService : ServiceBase
    {
        /// <summary>-1 when the order has an application already, else the rows written.</summary>
        public int RemoteFeeApply(string workOrderId, string workerCode, string organize, decimal fee, decimal distance, string remark)
        {
            if (GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkOrderID", workOrderId)) > 0)
                return -1;
            var rows = Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("WorkerCode", workerCode).Column("OrganizeCode", organize)
                .Column("Fee", fee).Column("Distance", distance).Column("Remark", remark).Column("ApproveState", "0").Column("CreateDate", DateTime.Now));
            if (rows > 0)
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, "申请远程费:" + fee + " " + remark, "", workerCode, organize, "RemoteFee");
            return rows;
        }
    }
}
