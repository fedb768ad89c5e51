using System;
using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Models
{
    /// <summary>A work order with its consumer and address (view view_WorkOrder over sms_WorkOrder).</summary>
    public class view_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string WorkerID { get; set; }
        public string Status { get; set; }
        public string ServiceType { get; set; }
        public string RepairType { get; set; }
        public string ReceivePoint { get; set; }
        public string ServicePoint { get; set; }
        public string IsInContract { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        public string Zone { get; set; }
        public string DetailAddress { get; set; }
        public DateTime? AppointmentDate { get; set; }
        public DateTime? DistributeDate { get; set; }
    }

    public class view_WorkOrderService : ServiceBase<view_WorkOrder>
    {
        /// <summary>
        /// The organize's orders it handed out to service points of other areas (transferred,
        /// foreign pick-up) that no point has taken yet.
        /// </summary>
        public int GetForeignDistributeOrderCount(string workerCode, string organizeCode)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("ReceivePoint", organizeCode)
                .AndWhere("Status", WorkOrder_Enums.Status.ApplyForServiceSuccess)
                .AndWhere("IsDistribution_CSM", "1")
                .AndWhere("DistributionType", 0)
                .AndWhere("DistributionStatus", WorkOrder_Enums.AllotOrderMethp.ForeignOrder));
        }
    }
}
