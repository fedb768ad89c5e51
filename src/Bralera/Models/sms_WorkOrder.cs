using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A work order (table sms_WorkOrder); FactoryWO is the order number of the partner (factory, mall) that sent it.</summary>
    public class sms_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string ConsumerID { get; set; }
        public string ProductNo { get; set; }
        public string ServiceType { get; set; }
        public string ServiceCategory { get; set; }
        public string RepairType { get; set; }
        public string Feedback { get; set; }
        public string Source { get; set; }
        public string SourceChild { get; set; }
        public string SaleBelong { get; set; }
        public string FactoryID { get; set; }
        public string FactoryWO { get; set; }
        public string SaleOrderNum { get; set; }
        public string Seller { get; set; }
        public string Sale_market { get; set; }
        public string Remark { get; set; }
        public string Status { get; set; }
        public DateTime? BuyDate { get; set; }
        public string ExpectDate { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sms_WorkOrderService : ServiceBase<sms_WorkOrder>
    {
        /// <summary>Adds a line to the work order's history (table sms_serviceLog).</summary>
        public int InsertWorkOrderLog(string workOrderId, string remark, string serviceStatus, string operaterCode, string organize, string operateType)
        {
            return new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, serviceStatus, operaterCode, organize, operateType);
        }
    }
}
