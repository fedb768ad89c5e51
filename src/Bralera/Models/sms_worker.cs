using System.Linq;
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
        public string Password { get; set; }
        public bool? IsStationLeader { get; set; }
        public string WXNumber { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string WorkerCode = "WorkerCode";
            public const string OrganizeName = "OrganizeName";
        }
    }

    public class sms_workerService : ServiceBase<sms_worker>
    {
        /// <summary>The technician with this code, or null.</summary>
        public sms_worker GetWorkerModel(string workerCode)
        {
            return GetModel(ParamQuery.Instance().AndWhere("WorkerCode", workerCode));
        }

        /// <summary>Saves every field of the technician (found by WorkerCode); the rows changed.</summary>
        public int UpdateModel(sms_worker model)
        {
            var update = ParamUpdate.Instance();
            foreach (var prop in typeof(sms_worker).GetProperties().Where(p => p.Name != "WorkerCode"))
                update.Column(prop.Name, prop.GetValue(model));
            return Update(update.AndWhere("WorkerCode", model.WorkerCode));
        }

        /// <summary>
        /// Work orders still assigned by a technician's number (WorkerID = WorkerNo, as older
        /// orders were) are moved to his code; the orders changed.
        /// </summary>
        public int UpdateWorkerCodeInWorkOrder()
        {
            using (var db = Db.Context())
                return db.Sql("update sms_WorkOrder set WorkerID=(select max(W.WorkerCode) from sms_worker W where W.WorkerNo=sms_WorkOrder.WorkerID) "
                    + "where WorkerID in (select WorkerNo from sms_worker where WorkerNo<>WorkerCode) "
                    + "and WorkerID not in (select WorkerCode from sms_worker)").Execute();
        }
    }
}
