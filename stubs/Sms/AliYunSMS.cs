// Stand-in for the Alibaba Cloud SMS gateway: records each message, sends nothing, answers OK.
using System.Collections.Generic;

namespace Bralera.Messages
{
    public static class AliYunSMS
    {
        /// <summary>The messages asked for, in order: the mobile and the code.</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> SendLoginVerifyCode(string mobile, string code)
        {
            lock (Sent)
                Sent.Add(new KeyValuePair<string, string>(mobile, code));
            if (string.IsNullOrEmpty(mobile) || mobile.Length != 11)
                return new Dictionary<string, string> { { "Code", "isv.MOBILE_NUMBER_ILLEGAL" }, { "Message", "invalid mobile number" } };
            return new Dictionary<string, string> { { "Code", "OK" }, { "Message", "OK" }, { "BizId", System.Guid.NewGuid().ToString("N") } };
        }
    }
}
