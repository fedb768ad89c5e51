using System;
using Bralera.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>Work-order results pushed by an outside customer-service system.</summary>
    public class CssWorkOrderModelService : ServiceBase
    {
        /// <summary>
        /// Applies a pushed result ({"WorkOrderID" (ours or the partner's FactoryWO), "Remark",
        /// "FinishDate"}) to the work order: it gets the status, the remark and the finish date (now
        /// when none), and a history line by the organize. Rows changed; 0 for an unknown order or
        /// unreadable data; -2 when the order already has this status (pushed before).
        /// </summary>
        public int UpdateWorkOrderInfo(string json, string status, string organize, string operateType)
        {
            JObject data;
            try
            {
                data = JObject.Parse(json ?? "");
            }
            catch (JsonReaderException)
            {
                return 0;
            }
            var workOrders = new sms_WorkOrderService();
            var order = workOrders.GetModel(ParamQuery.Instance().Select("WorkOrderID,Status")
                .AndWhere("WorkOrderID", null, w => "(WorkOrderID=" + w.Param((string)data["WorkOrderID"]) + " or FactoryWO=" + w.Param((string)data["WorkOrderID"]) + ")"));
            if (order == null)
                return 0;
            if (order.Status == status)
                return -2;
            var remark = (string)data["Remark"] ?? "";
            var finish = DateTime.TryParse((string)data["FinishDate"], out var date) ? date : DateTime.Now;
            int rows = workOrders.Update(ParamUpdate.Instance().Column("Status", status).Column("WorkerRemark", remark)
                .Column("FinishDate", finish).Column("LastOperateDate", DateTime.Now).AndWhere("WorkOrderID", order.WorkOrderID));
            if (rows > 0)
                workOrders.InsertWorkOrderLog(order.WorkOrderID, "外部系统同步:" + remark, status, "ServiceExternal", organize, operateType);
            return rows;
        }
    }
}
