using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>WeChat messages to push to consumers (table sys_WXPushRecord); a sender outside this program sends them.</summary>
    public class sys_WXPushRecordService : ServiceBase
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
}
