using System;
using Bralera.Core;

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
        public string Tel { get; set; }
        public string Phone { get; set; }
        public string UsedBrand { get; set; }
        public string UsedModel { get; set; }
        public string UsedType { get; set; }
        public string PendingType { get; set; }
        public string ExpectTimeSlot { get; set; }
        public DateTime? WorkerConfirmTime { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string WorkOrderID = "WorkOrderID";
        }
    }

    public class view_WorkOrderService : ServiceBase<view_WorkOrder>
    {
    }
}
