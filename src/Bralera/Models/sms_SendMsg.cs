using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A verify code sent by SMS (table sms_SendMsg): mobile (Moblie), code, the client's TimeToken.</summary>
    public class sms_SendMsg
    {
        public string GUID { get; set; }
        public string Moblie { get; set; }
        public string Code { get; set; }
        public string TimeToken { get; set; }
    }

    public class sms_SendMsgService : ServiceBase<sms_SendMsg>
    {
    }
}
