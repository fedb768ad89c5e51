// Stand-in for the SMS gateways (shared part of AliYunSMS and SendYunMessage): checks the number
// as a gateway does, records the message instead of sending it, answers as the gateway answers.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Bralera.Messages
{
    internal static class SmsGateway
    {
        /// <summary>Code "OK" and the message recorded in sent; a number that is no mainland mobile gets the gateway's refusal.</summary>
        internal static Dictionary<string, string> Send(List<KeyValuePair<string, string>> sent, string mobile, string text)
        {
            if (!Regex.IsMatch(mobile ?? "", @"^1\d{10}$"))
                return new Dictionary<string, string> { { "Code", "isv.MOBILE_NUMBER_ILLEGAL" }, { "Message", "invalid mobile number" } };
            lock (sent)
            {
                sent.Add(new KeyValuePair<string, string>(mobile, text));
                return new Dictionary<string, string> { { "Code", "OK" }, { "Message", "OK" }, { "BizId", mobile + "^" + sent.Count } };
            }
        }
    }
}
