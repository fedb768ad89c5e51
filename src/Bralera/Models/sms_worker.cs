using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician (table sms_worker); OrganizeName holds the code of his service point.</summary>
    public class sms_worker
    {
        public string WorkerCode { get; set; }
        public string WorkerNo { get; set; }
        public string WorkerName { get; set; }
        public string OrganizeName { get; set; }
        public string OrganizeNameTwo { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string WorkerCode = "WorkerCode";
        }
    }

    public class sms_workerService : ServiceBase<sms_worker>
    {
        /// <summary>The technician with this code, or null.</summary>
        public sms_worker GetWorkerModel(string workerCode)
        {
            return GetModel(ParamQuery.Instance().AndWhere("WorkerCode", workerCode));
        }
    }
}
