using System.Linq;
using Bralera.Core;
using System;
using System.Web.Security;
using System.Collections.Generic;
using Bralera.Data;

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
            public const string WorkerPoints = "WorkerPoints";
            public const string OrganizeName = "OrganizeName";
    }
        public string Mobile { get; set; }
        public string AuditState { get; set; }
        public decimal? WorkerPoints { get; set; }
        public string WXNumber { get; set; }
        public bool? IsStationLeader { get; set; }
        public string Pic { get; set; }
        public string HealthPic { get; set; }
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
        /// <summary>Days a new member of a service point may work before the service fee is paid.</summary>
        public const int TrialDays = 7;

        /// <summary>
        /// Adds a technician (code = mobile) to the service point of leaderCode: the technician row
        /// (an unfinished sign-up with this mobile is completed) and his membership with the trial
        /// period. 1 when added, 0 when the leader is unknown.
        /// </summary>
        public int AddWorker(string leaderCode, string workerName, string mobile, string workerShopType, string materialType, string materialName, string remark, string employeeType)
        {
            var leader = GetWorkerModel(leaderCode);
            if (leader == null || string.IsNullOrEmpty(mobile))
                return 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                var exists = db.Sql("select WorkerCode from sms_worker where WorkerCode=@0", mobile).QuerySingle<string>() != null;
                if (!exists)
                    db.Sql("insert into sms_worker (WorkerCode,mobile,WorkerNo,CreateDate) values (@0,@0,@1,@2)",
                        mobile, StoreKeyWithType(db, "WN", "yymmdd", 5, "sms_worker", "WorkerNo"), DateTime.Now).Execute();
                db.Sql("update sms_worker set WorkerName=@0,WorkerShopType=@1,IndustryParentType=@2,IndustryParentTypeName=@3,Remark=@4,OrganizeName=@5,AuditState='passed',JobStatus='1',IsStationLeader=0 where WorkerCode=@6",
                    workerName, workerShopType, materialType, materialName, remark, leader.OrganizeName, mobile).Execute();
                db.Sql("insert into sms_WorkerOrganize (WorkerCode,OrganizeCode,IsPay,IsDeleted,WorkerType,ServiceBeginTime,ServiceEndTime) values (@0,@1,0,0,@2,@3,@4)",
                    mobile, leader.OrganizeName, employeeType, DateTime.Now, DateTime.Now.AddDays(TrialDays)).Execute();
                db.Commit();
                return 1;
            }
        }

        /// <summary>
        /// Changes a technician of leaderCode's service point (by WorkerNo); a new mobile becomes his
        /// code everywhere. The rows changed (0 when he is not in that service point).
        /// </summary>
        public int EditWorker(string workerNo, string leaderCode, string name, string mobile, string workerShopType, string materialType, string materialName, string remark)
        {
            var leader = GetWorkerModel(leaderCode);
            if (leader == null)
                return 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                var code = db.Sql("select WorkerCode from sms_worker where WorkerNo=@0 and OrganizeName=@1", workerNo, leader.OrganizeName).QuerySingle<string>();
                if (code == null)
                    return 0;
                var newCode = string.IsNullOrEmpty(mobile) ? code : mobile;
                var rows = db.Sql("update sms_worker set WorkerName=@0,WorkerCode=@1,mobile=@1,WorkerShopType=@2,IndustryParentType=@3,IndustryParentTypeName=@4,Remark=@5 where WorkerCode=@6",
                    name, newCode, workerShopType, materialType, materialName, remark, code).Execute();
                db.Sql("update sms_WorkerOrganize set WorkerCode=@0 where WorkerCode=@1", newCode, code).Execute();
                db.Commit();
                return rows;
            }
        }

        /// <summary>Takes a technician out of a service point: his membership is marked deleted and, when it is his current point, he leaves the job. The memberships changed.</summary>
        public int DelWorker(string workerCode, string operatorCode, string organizeCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var rows = db.Sql("update sms_WorkerOrganize set IsDeleted=1 where WorkerCode=@0 and OrganizeCode=@1", workerCode, organizeCode).Execute();
                db.Sql("update sms_worker set JobStatus='0' where WorkerCode=@0 and OrganizeName=@1", workerCode, organizeCode).Execute();
                db.Commit();
                return rows;
            }
        }

        /// <summary>The stock of one material held by each technician of workerCode's service point.</summary>
        public List<dynamic> GetOneMaterialALLWorkerStock(string workerCode, string materialCode)
        {
            var organize = GetWorkerModel(workerCode)?.OrganizeName;
            return GetDynamicList(ParamQuery.Instance()
                .Select("w.WorkerCode,w.WorkerName,s.MaterialCode,s.MaterialName,s.NormalNum,s.RecoveryNum,s.Num")
                .From("view_warehouseStock s inner join sms_worker w on w.WorkerCode=s.WorkerCode")
                .AndWhere("w.OrganizeName", organize)
                .AndWhere("s.MaterialCode", materialCode)
                .OrderBy("s.NormalNum desc"));
        }

        /// <summary>The technician's credit limit for materials (MoneyLimited of his own warehouse; 0 when none).</summary>
        public decimal GetWorkerLimitedMoney(string workerCode)
        {
            return new sys_warehouseService().GetField<decimal>(ParamQuery.Instance().Select("MoneyLimited").AndWhere("WarehouseCode", workerCode));
        }
    }
}
