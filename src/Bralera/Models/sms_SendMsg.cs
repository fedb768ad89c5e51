using Bralera.Core;
using System;

namespace Bralera.Models
{
    /// <summary>A verification code sent by SMS (table sms_SendMsg); TimeToken ties it to the app's request.</summary>
    public class sms_SendMsg
    {
        public string GUID { get; set; }
        public string Moblie { get; set; }
        public string Code { get; set; }
        public string TimeToken { get; set; }
        public string IP { get; set; }
        public bool? IsSucceed { get; set; }
        public DateTime? SendTime { get; set; }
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
