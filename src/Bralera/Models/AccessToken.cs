using System;
using System.Collections.Generic;
using Bralera.Core;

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
    }

    public class AccessTokenService : ServiceBase<AccessToken>
    {
        /// <summary>The token's row; an empty AccessToken when the token is unknown.</summary>
        public AccessToken GetToken(string token)
        {
            return GetModel(ParamQuery.Instance().AndWhere("token", token)) ?? new AccessToken();
        }
    }
}
