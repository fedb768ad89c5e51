// Stand-in for Alibaba Cloud SMS (SendSms with the login-code template): nothing is sent; every
// message is recorded in Sent, and the answer is the gateway's: Code "OK", or its error code for a
// number that is no mainland mobile number.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Bralera.Messages
{
    public static class AliYunSMS
    {
        /// <summary>The messages "sent": (number, code).</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> SendLoginVerifyCode(string phoneNumber, string code)
        {
            if (phoneNumber == null || !Regex.IsMatch(phoneNumber, "^1[0-9]{10}$"))
                return new Dictionary<string, string> { { "Code", "isv.MOBILE_NUMBER_ILLEGAL" }, { "Message", "非法手机号" }, { "RequestId", Guid.NewGuid().ToString() } };
            lock (Sent)
                Sent.Add(new KeyValuePair<string, string>(phoneNumber, code));
            return new Dictionary<string, string> { { "Code", "OK" }, { "Message", "OK" }, { "BizId", Guid.NewGuid().ToString("N") }, { "RequestId", Guid.NewGuid().ToString() } };
        }
    }
}
