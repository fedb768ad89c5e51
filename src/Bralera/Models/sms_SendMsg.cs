using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A verification code sent by SMS (table sms_SendMsg); TimeToken ties it to the app's request.</summary>
    public class sms_SendMsg
    {
        public string GUID { get; set; }
    }

    public class sms_SendMsgService : ServiceBase<sms_SendMsg>
    {
    }
}
