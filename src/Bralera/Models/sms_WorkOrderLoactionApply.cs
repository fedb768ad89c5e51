using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician's check-in (location) at a work order (table sms_WorkOrderLoactionApply).</summary>
    public class sms_WorkOrderLoactionApply
    {
        public int ID { get; set; }
        public string WorkOrderID { get; set; }
        public string WorkerCode { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string LatTo { get; set; }
        public string LngTo { get; set; }
        public string Address { get; set; }
        public string AddressBid { get; set; }
        public string Remark { get; set; }
        public string Pic { get; set; }
        public string ApproveState { get; set; }
        public decimal DefaultDistance { get; set; }
        public decimal LocationDistance { get; set; }
        public string LocationResult { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatePerson { get; set; }
    }

    public class sms_WorkOrderLoactionApplyService : ServiceBase<sms_WorkOrderLoactionApply>
    {
    }
}
