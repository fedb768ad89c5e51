using System;
using Bralera.Core;

namespace Bralera.Models
{

    public class sys_WXPushRecordService : ServiceBase<sys_WXPushRecord>
    {
        private void Push(string workOrderId, string type)
        {
            var consumerId = new sms_WorkOrderService().GetField<string>(ParamQuery.Instance().Select("ConsumerID").AndWhere("WorkOrderID", workOrderId));
            Insert(ParamInsert.Instance().Column("BusinessNo", workOrderId).Column("ConsumerID", consumerId).Column("PushType", type)
                .Column("IsSend", 0).Column("CreateDate", DateTime.Now));
        }

        /// <summary>Asks the order's consumer (official account) to rate the finished order.</summary>
        public void WXPushEvaluation(string workOrderId)
        {
            Push(workOrderId, "Evaluation");
        }

        /// <summary>As WXPushEvaluation, through the mall's mini program.</summary>
        public void MallWXPushEvaluation(string workOrderId)
        {
            Push(workOrderId, "MallEvaluation");
        }
        /// <summary>Marks the pushed message with this RequestId as answered (IsResponse, ResponseTime). Rows changed.</summary>
        public int ResponseRecord(string requestId)
        {
            return Update(ParamUpdate.Instance().Column("IsResponse", 1).Column("ResponseTime", DateTime.Now).AndWhere("RequestId", requestId));
        }
    }
    /// <summary>
    /// A WeChat reminder pushed about a device (table sys_WXPushRecord; PushLogID the push it was
    /// part of, type its kind), and whether the consumer then made a booking (IsDeclaration).
    /// </summary>
    public class sys_WXPushRecord
    {
        public int Id { get; set; }
        public string PushLogID { get; set; }
        public string DeviceNo { get; set; }
        public string type { get; set; }
        public bool? IsDeclaration { get; set; }
        public DateTime? DeclarationTime { get; set; }
        public DateTime? CreateDate { get; set; }
    }
}
