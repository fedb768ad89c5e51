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
    }
}
