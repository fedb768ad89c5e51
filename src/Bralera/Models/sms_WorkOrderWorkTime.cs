using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The time a work order spent in each stage (table sms_WorkOrderWorkTime).</summary>
    public class sms_WorkOrderWorkTimeService : ServiceBase
    {
        /// <summary>Records the minutes from the order's creation to now, at the stage (status) it reaches.</summary>
        public void CalWorkTime(object db, string workOrderId, sms_WorkOrder order, string status)
        {
            var start = order?.CreateDate ?? DateTime.Now;
            Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("Status", status)
                .Column("Minutes", (int)(DateTime.Now - start).TotalMinutes).Column("CreateDate", DateTime.Now));
        }
    }
}
