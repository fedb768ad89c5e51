using System;
using System.Globalization;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Taking in work orders (receiving, putting on hold).</summary>
    public class sms_WorkReceiveService : ServiceBase
    {
        /// <summary>
        /// Puts a work order on hold: param.form gives WorkOrderID, the Status, since when
        /// (PaddingDuration), when to take it up again (WakeUpDate) and the Remark logged. Rows changed.
        /// </summary>
        public int PendingAudit(dynamic param)
        {
            var form = param.form;
            string id = form.WorkOrderID;
            string status = form.Status;
            int rows = new sms_WorkOrderService().Update(ParamUpdate.Instance()
                .Column("Status", status)
                .Column("PaddingDuration", DateTime.Parse((string)form.PaddingDuration, CultureInfo.InvariantCulture))
                .Column("WakeUpDate", DateTime.Parse((string)form.WakeUpDate, CultureInfo.InvariantCulture))
                .Column("LastOperateDate", DateTime.Now)
                .AndWhere("WorkOrderID", id));
            if (rows > 0)
                new sms_WorkOrderService().InsertWorkOrderLog(id, (string)form.Remark, status, "", "", "PendingAudit");
            return rows;
        }
    }
}
