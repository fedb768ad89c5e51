using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A verification code sent by SMS, or a failed attempt (table sms_SendMsg): Code holds the code
    /// sent, or why nothing was sent when IsSucceed is false. Moblie is the number.
    /// </summary>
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
        /// <summary>Records one sending (or failed attempt) now; rows written.</summary>
        public int MsgInsert(string mobile, string guid, string timeToken, string ip, string code, bool isSucceed)
        {
            return Insert(ParamInsert.Instance().Column("GUID", guid).Column("Moblie", mobile).Column("Code", code)
                .Column("TimeToken", timeToken).Column("IP", ip).Column("IsSucceed", isSucceed).Column("SendTime", DateTime.Now));
        }
    }
}
