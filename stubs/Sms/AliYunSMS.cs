// Stand-in for Alibaba Cloud SMS (SendSms) sending the sign-in verification code: the message is
// recorded in Sent, not sent.
using System.Collections.Generic;

namespace Bralera.Messages
{
    public static class AliYunSMS
    {
        /// <summary>(mobile, code) of every code "sent".</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> SendLoginVerifyCode(string mobile, string code)
        {
            return SmsGateway.Send(Sent, mobile, code);
        }
    }
}
