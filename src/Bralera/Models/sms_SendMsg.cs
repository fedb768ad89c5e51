using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A verify-code SMS sent or refused (table sms_SendMsg; Moblie as spelt there).</summary>
    public class sms_SendMsg
    {
        public string GUID { get; set; }
        public string Moblie { get; set; }
        public string Code { get; set; }
    }

    public class sms_SendMsgService : ServiceBase<sms_SendMsg>
    {
        /// <summary>
        /// Records one send (now): the mobile, the client's time token and IP, the code sent, or on a
        /// refusal its reason, and whether it went out. Returns the rows written.
        /// </summary>
        public int MsgInsert(string mobile, string guid, string timeToken, string ip, string code, bool isSucceed)
        {
            return Insert(ParamInsert.Instance().Column("GUID", guid).Column("Moblie", mobile).Column("SendTime", DateTime.Now)
                .Column("Code", code).Column("TimeToken", timeToken).Column("IP", ip).Column("IsSucceed", isSucceed));
        }
    }
}
