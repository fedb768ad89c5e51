// Stand-in for the second SMS gateway ("Yun" messages) that sends login codes: nothing is sent;
// every message is recorded in Sent and the gateway's answer is returned under "Code" ("OK", or
// its error for a number that is no mainland mobile number).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Bralera.Utils
{
    public static class SendYunMessage
    {
        /// <summary>The messages "sent": (number, code).</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> getSMSCallBack(string phoneNumber, string code)
        {
            if (phoneNumber == null || !Regex.IsMatch(phoneNumber, "^1[0-9]{10}$"))
                return new Dictionary<string, string> { { "Code", "MOBILE_ERROR" } };
            lock (Sent)
                Sent.Add(new KeyValuePair<string, string>(phoneNumber, code));
            return new Dictionary<string, string> { { "Code", "OK" } };
        }
    }
}
