using Bralera.Core;
using System.Collections.Generic;
using System;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>A system (back-office) user (table sys_user).</summary>
    public class sys_user
    {
        public string UserCode { get; set; }
        public string UserMobile { get; set; }
        public string OrganizeCode { get; set; }
        /// <summary>The user sees only the consumers he handles himself.</summary>
        public bool? IsSelfView { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public string MicroOpenID { get; set; }
        public string Email { get; set; }
        /// <summary>The mail account's authorization code (used to send mail as Email).</summary>
        public string Description { get; set; }
        public bool? IsEnable { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string UserCode = "UserCode";
            public const string IsEnable = "IsEnable";
            public const string MicroOpenID = "MicroOpenID";
        }
    }

    public class sys_userService : ServiceBase<sys_user>
    {
        /// <summary>The users of an organize: value (UserCode) and text (UserName).</summary>
        public List<dynamic> GetUserListByOrganizeCode(string organizeCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("UserCode as value,UserName as text").AndWhere("OrganizeCode", organizeCode).OrderBy("UserCode"));
        }
        /// <summary>The password a new account starts with.</summary>
        private const string FirstPassword = "1234";

        /// <summary>
        /// Adds a clerk (code and mobile = mobile) to the service point organizeCode: the account,
        /// its organize map and the membership (WorkerType = employeeType) with the trial period.
        /// 1 when added. db (optional) is the caller's context.
        /// </summary>
        public int InsertClerk(IDbContext db, string mobile, string name, string organizeCode, string employeeType, string createPerson)
        {
            var own = db == null;
            db = db ?? Db.Context().UseTransaction(true);
            try
            {
                db.Sql("insert into sys_user (UserCode,UserId,UserName,Password,OrganizeCode,OrganizeName,UserMobile,IsEnable,CreatePerson,CreateDate) values (@0,@0,@1,@2,@3,@4,@0,1,@5,@6)",
                    mobile, name, NewKey.GetMd5HashStr(FirstPassword).ToLower(), organizeCode,
                    db.Sql("select OrganizeName from sys_organize where OrganizeCode=@0", organizeCode).QuerySingle<string>(), createPerson, DateTime.Now).Execute();
                db.Sql("insert into sys_userOrganizeMap (OrganizeCode,UserCode) values (@0,@1)", organizeCode, mobile).Execute();
                db.Sql("insert into sms_WorkerOrganize (WorkerCode,OrganizeCode,IsPay,IsDeleted,WorkerType,ServiceBeginTime,ServiceEndTime) values (@0,@1,0,0,@2,@3,@4)",
                    mobile, organizeCode, employeeType, DateTime.Now, DateTime.Now.AddDays(sms_workerService.TrialDays)).Execute();
                if (own)
                    db.Commit();
                return 1;
            }
            finally
            {
                if (own)
                    db.Dispose();
            }
        }

        /// <summary>Removes a back-office account with its role and organize maps; its memberships are marked deleted. 1 when the account was removed.</summary>
        public int DeleteFactory(string userCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("delete from sys_userRoleMap where UserCode=@0", userCode).Execute();
                db.Sql("delete from sys_userOrganizeMap where UserCode=@0", userCode).Execute();
                db.Sql("update sms_WorkerOrganize set IsDeleted=1 where WorkerCode=@0", userCode).Execute();
                var rows = db.Sql("delete from sys_user where UserCode=@0", userCode).Execute();
                db.Commit();
                return rows;
            }
        }

        /// <summary>Sets the service categories (codes "a,b") of an account or organize, replacing the ones it had.</summary>
        public void SaveServiceCategoryMap(string userCode, string categories)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("delete from sys_userServiceCategoryMap where UserCode=@0", userCode).Execute();
                foreach (var category in (categories ?? "").Split(','))
                {
                    if (category.Trim().Length > 0)
                        db.Sql("insert into sys_userServiceCategoryMap (UserCode,ServiceCategory) values (@0,@1)", userCode, category.Trim()).Execute();
                }
                db.Commit();
            }
        }

        /// <summary>
        /// The company whose agent levels (sys_code NetPointLevel) the user's organize follows: the
        /// top of its UperOrganize chain. level gets the Seq of the organize's own level there (0 when none).
        /// </summary>
        public string GetUserOrgnaize(string userCode, ref int level)
        {
            using (var db = Db.Context())
            {
                var organize = db.Sql("select A.OrganizeCode,B.OrganizeLevel,B.UperOrganize from sys_user A left join sys_organize B on B.OrganizeCode=A.OrganizeCode where A.UserCode=@0", userCode).QuerySingle();
                if (organize == null || organize.OrganizeCode == null)
                    return null;
                string top = organize.OrganizeCode;
                string upper = organize.UperOrganize;
                var seen = new HashSet<string> { top };
                while (!string.IsNullOrEmpty(upper) && upper != "0" && seen.Add(upper))
                {
                    top = upper;
                    upper = db.Sql("select UperOrganize from sys_organize where OrganizeCode=@0", upper).QuerySingle<string>();
                }
                level = db.Sql("select Seq from sys_code where CodeType='NetPointLevel' and OrganizeCode=@0 and value=@1", top, (string)organize.OrganizeLevel).QuerySingle<int?>() ?? 0;
                return top;
            }
        }

        /// <summary>
        /// The user and every user under him (sys_user.ParentCode, all levels down) as the SQL list
        /// 'a','b' (for "in (...)"); without withSelf the user himself is left out unless no one is
        /// under him.
        /// </summary>
        public string GetXiaJiSaler(string userCode, bool withSelf = true)
        {
            var codes = new List<string>();
            var next = new List<string> { userCode };
            using (var db = Db.Context())
            {
                while (next.Count > 0)
                {
                    var found = new List<string>();
                    foreach (var code in next)
                        foreach (var sub in db.Sql("select UserCode from sys_user where ParentCode=@0", code).QueryMany<string>())
                            if (sub != userCode && !codes.Contains(sub) && !found.Contains(sub))
                                found.Add(sub);
                    codes.AddRange(found);
                    next = found;
                }
            }
            if (withSelf || codes.Count == 0)
                codes.Insert(0, userCode);
            return Bralera.Utils.ApiUtils.StringToDeleteSQLNoBrace(string.Join(",", codes));
        }

        /// <summary>
        /// Opens an approved dealer: his account (user), his warehouse (code = his organize code)
        /// under the approver's warehouse, its organize map, his commission account, his organize
        /// marked valid and passed, and the recommender's prize (CommissionType 03, granted when
        /// enabled). db (optional) is the caller's context.
        /// </summary>
        public void InsertUserAndWarehouse(IDbContext db, sys_user user, sys_warehouse parent, string organizeName, string organizeCode,
            string recommendName, string recommendCode, decimal? recommendPrize, bool enabled)
        {
            var own = db == null;
            db = db ?? Db.Context().UseTransaction(true);
            try
            {
                if (db.Sql("select count(*) from sys_user where UserCode=@0", user.UserCode).QuerySingle<int>() == 0)
                    db.Sql("insert into sys_user (UserCode,UserId,UserName,UserMobile,OrganizeCode,OrganizeName,IsEnable,Description,MicroOpenID,Password,CreateDate) values (@0,@0,@1,@2,@3,@4,@5,@6,@7,@8,@9)",
                        user.UserCode, user.UserName, user.UserMobile, organizeCode, organizeName, enabled, user.Description, user.MicroOpenID,
                        NewKey.GetMd5HashStr(FirstPassword).ToLower(), DateTime.Now).Execute();
                if (db.Sql("select count(*) from sys_warehouse where WarehouseCode=@0", organizeCode).QuerySingle<int>() == 0)
                {
                    db.Sql("insert into sys_warehouse (WarehouseCode,WarehouseName,ParentCode,OrganizeCode,IsEnable,CreateDate) values (@0,@1,@2,@0,@3,@4)",
                        organizeCode, organizeName, parent?.WarehouseCode, enabled, DateTime.Now).Execute();
                    db.Sql("insert into sys_warehouseOrganizeMap (WarehouseCode,OrganizeCode) values (@0,@0)", organizeCode).Execute();
                }
                if (db.Sql("select count(*) from sms_AgentAccount where OrganizeCode=@0", organizeCode).QuerySingle<int>() == 0)
                    db.Sql("insert into sms_AgentAccount (OrganizeCode,CanDrawMoneySum,PrepareDrawMoneySum,AlreadyDrawMoneySum) values (@0,0,0,0)", organizeCode).Execute();
                db.Sql("update sys_organize set AuditState=@0,AuditDate=@1,IsValidPoint=@2 where OrganizeCode=@3", enabled ? "2" : "3", DateTime.Now, enabled, organizeCode).Execute();
                if (!string.IsNullOrEmpty(recommendCode) && recommendPrize.GetValueOrDefault() > 0)
                    db.Sql("insert into sms_AgentCommission (RowId,OrganizeCode,CommissionType,SaleOrderBillNo,CommissionFee,IsAudi,WithDrawMoneyState,CreateDate) values (@0,@1,'03',@2,@3,@4,'0',@5)",
                        Guid.NewGuid().ToString(), recommendCode, organizeCode, recommendPrize, enabled, DateTime.Now).Execute();
                if (own)
                    db.Commit();
            }
            finally
            {
                if (own)
                    db.Dispose();
            }
        }

        /// <summary>Enables a dealer opened disabled (his account and warehouse, the organize valid and passed) and grants the recommender's prize. db (optional) is the caller's context.</summary>
        public void UpdateUserAndWarehouse(IDbContext db, sys_user user, string organizeCode, string recommendCode, string recommendName, decimal? recommendPrize)
        {
            var own = db == null;
            db = db ?? Db.Context().UseTransaction(true);
            try
            {
                db.Sql("update sys_user set IsEnable=1,MicroOpenID=@0 where UserCode=@1", user.MicroOpenID, user.UserCode).Execute();
                db.Sql("update sys_warehouse set IsEnable=1 where WarehouseCode=@0", organizeCode).Execute();
                db.Sql("update sys_organize set AuditState='2',AuditDate=@0,IsValidPoint=1 where OrganizeCode=@1", DateTime.Now, organizeCode).Execute();
                db.Sql("update sms_AgentCommission set IsAudi=1 where OrganizeCode=@0 and CommissionType='03' and SaleOrderBillNo=@1", recommendCode, organizeCode).Execute();
                if (own)
                    db.Commit();
            }
            finally
            {
                if (own)
                    db.Dispose();
            }
        }
    }
}
