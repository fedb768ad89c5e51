using System.Linq;
using Bralera.Core;
using System;
using System.Web.Security;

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

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string WorkerCode = "WorkerCode";
        }
        public string Mobile { get; set; }
        public string AuditState { get; set; }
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

        /// <summary>
        /// Signs a technician in again with the hashCode the password sign-in gave him: the MD5
        /// (hex) of his WorkerNo followed by his password. "-1" when there is no such technician,
        /// "-2" when the hash does not match, else "1", and a push client id given (cid) is stored.
        /// </summary>
        public string App_AutoLogin(string workerCode, string hashCode, string cid)
        {
            var worker = GetWorkerModel(workerCode);
            if (worker == null)
                return "-1";
            var expected = FormsAuthentication.HashPasswordForStoringInConfigFile(worker.WorkerNo + worker.Password, "MD5");
            if (!string.Equals(expected, hashCode, StringComparison.OrdinalIgnoreCase))
                return "-2";
            if (!string.IsNullOrEmpty(cid))
                Update(ParamUpdate.Instance().Column("Cid", cid).AndWhere("WorkerCode", workerCode));
            return "1";
        }

        /// <summary>Stores the app's push client id, device and iOS token for the technician; the rows written.</summary>
        public int UpdateCid(string workerCode, string cid, string device, string iosToken)
        {
            return Update(ParamUpdate.Instance().Column("Cid", cid).Column("Device", device).Column("IosToken", iosToken)
                .AndWhere("WorkerCode", workerCode));
        }
    }
}
