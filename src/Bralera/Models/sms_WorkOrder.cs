using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A work order (table sms_WorkOrder): its technician (WorkerID), status, fee got from the user.</summary>
    public class sms_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public decimal GetUserFee { get; set; }
    }

    public class sms_WorkOrderService : ServiceBase<sms_WorkOrder>
    {
        /// <summary>The technician's work orders counted by service type (key ServiceType); only those created from startDate / up to endDate when given.</summary>
        public Dictionary<string, int> GetWorkTypeCount(string workerCode, string startDate, string endDate)
        {
            var query = ParamQuery.Instance().Select("ServiceType,count(*) as Num").AndWhere("WorkerID", workerCode).GroupBy("ServiceType");
            if (!string.IsNullOrEmpty(startDate))
                query.AndWhere("CreateDate", startDate, Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(endDate))
                query.AndWhere("CreateDate", endDate, Cp.LessEqual);
            var counts = new Dictionary<string, int>();
            foreach (var row in GetDynamicList(query))
                counts[(string)row.ServiceType ?? ""] = System.Convert.ToInt32(row.Num);
            return counts;
        }
    }
}
