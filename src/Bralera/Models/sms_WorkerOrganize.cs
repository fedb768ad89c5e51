using Bralera.Core;
using System;

namespace Bralera.Models
{

    public class sms_WorkerOrganizeService : ServiceBase<sms_WorkerOrganize>
    {
    }
    /// <summary>
    /// A technician's or clerk's membership of a service point (table sms_WorkerOrganize): his job
    /// (WorkerType), whether the service fee is paid and the period it covers.
    /// </summary>
    public class sms_WorkerOrganize
    {
        public int ID { get; set; }
        public string WorkerCode { get; set; }
        public string OrganizeCode { get; set; }
        public string WorkerType { get; set; }
        public bool? IsPay { get; set; }
        public bool? IsDeleted { get; set; }
        public DateTime? ServiceBeginTime { get; set; }
        public DateTime? ServiceEndTime { get; set; }
    }
}
