// Stand-in for Alibaba Cloud SMS (dysmsapi SendSms) as the login verify-code sender: a message is
// recorded in Sent, not sent. The answer carries the gateway's Code: "OK", or
// "isv.MOBILE_NUMBER_ILLEGAL" for a number that is no mainland mobile number.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Bralera.Messages
{
    public static class AliYunSMS
    {
        /// <summary>The messages accepted so far: mobile and verify code.</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> SendLoginVerifyCode(string mobile, string code)
        {
            var answer = new Dictionary<string, string> { ["RequestId"] = Guid.NewGuid().ToString().ToUpper() };
            if (!Regex.IsMatch(mobile ?? "", "^1[0-9]{10}$"))
            {
                answer["Code"] = "isv.MOBILE_NUMBER_ILLEGAL";
                answer["Message"] = "invalid mobile number";
                return answer;
            }
            lock (Sent)
                Sent.Add(new KeyValuePair<string, string>(mobile, code));
            answer["Code"] = "OK";
            answer["Message"] = "OK";
            answer["BizId"] = DateTime.Now.Ticks.ToString();
            return answer;
        }
    }
}
