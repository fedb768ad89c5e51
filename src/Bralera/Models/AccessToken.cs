using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Models
{
    /// <summary>A sign-in token of a technician (table AccessToken).</summary>
    public class AccessToken
    {
        public string token { get; set; }
        public string WorkerCode { get; set; }
        public string WorkerNo { get; set; }
        public string WorkerName { get; set; }
        public DateTime? createTime { get; set; }
        public DateTime? endTime { get; set; }
        public string ipaddress { get; set; }
        public string WorkerAgent { get; set; }
        /// <summary>The app version the technician signed in with.</summary>
        public string version { get; set; }
    }

    public class AccessTokenService : ServiceBase<AccessToken>
    {
        /// <summary>The token's row; an empty AccessToken when the token is unknown.</summary>
        public AccessToken GetToken(string token)
        {
            return GetModel(ParamQuery.Instance().AndWhere("token", token)) ?? new AccessToken();
        }

        /// <summary>The token row of the technician (or system user); an empty AccessToken when he has none.</summary>
        public AccessToken GetToken(string workerCode, string workerNo)
        {
            return GetModel(ParamQuery.Instance().AndWhere("WorkerCode", workerCode).AndWhere("WorkerNo", workerNo)) ?? new AccessToken();
        }

        public int InsertModel(AccessToken token)
        {
            return Insert(Columns(ParamInsert.Instance(), token, (q, c, v) => q.Column(c, v)));
        }

        /// <summary>Writes the row of the token's technician (WorkerCode and WorkerNo) with the token's values.</summary>
        public int UpdateModel(AccessToken token)
        {
            return Update(Columns(ParamUpdate.Instance(), token, (q, c, v) => q.Column(c, v))
                .AndWhere("WorkerCode", token.WorkerCode).AndWhere("WorkerNo", token.WorkerNo));
        }

        private static T Columns<T>(T query, AccessToken token, Func<T, string, object, T> column)
        {
            foreach (var prop in typeof(AccessToken).GetProperties())
                query = column(query, prop.Name, prop.GetValue(token));
            return query;
        }

        /// <summary>
        /// Signs the technician in: his token row gets a new token value valid for 7 days (a first
        /// sign-in adds the row), with the caller's address, user agent and app version.
        /// The rows written; 0 when none was.
        /// </summary>
        public int TokenLogin(View_WorkerLogin worker, string version)
        {
            return SignIn(worker.WorkerCode, worker.WorkerNo, worker.WorkerName, 7, version);
        }

        private int SignIn(string code, string no, string name, int days, string version)
        {
            var token = GetToken(code, no);
            var isNew = token.WorkerCode == null;
            var request = HttpContext.Current?.Request;
            token.token = Guid.NewGuid().ToString("N");
            token.WorkerCode = code;
            token.WorkerNo = no;
            token.WorkerName = name;
            token.createTime = DateTime.Now;
            token.endTime = DateTime.Now.AddDays(days);
            token.ipaddress = request == null ? "" : ApiUtils.GetIPAdress(request);
            token.WorkerAgent = request?.UserAgent;
            token.version = version;
            return isNew ? InsertModel(token) : UpdateModel(token);
        }

        /// <summary>Adds the token as signed in now to the sign-in history (table sys_LoginLog).</summary>
        public void InsertLoginLog(AccessToken token)
        {
            using (var db = Db.Context())
                Columns(db.Insert("sys_LoginLog"), token, (q, c, v) => q.Column(c, v)).Column("LoginTime", DateTime.Now).Execute();
        }

        /// <summary>Signs the agent (a sys_user row: UserCode, UserId, UserName) in as TokenLogin does, for 30 days. The rows written.</summary>
        public int TokenLoginAgent(dynamic user, string version)
        {
            return SignIn((string)user.UserCode, (string)user.UserId, (string)user.UserName, 30, version);
        }
    }
}
