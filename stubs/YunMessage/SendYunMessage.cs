// Stand-in for the "Yun" SMS gateway (the second verify-code sender): a message is recorded in
// Sent, not sent. The answer's Code is "OK" when the gateway takes the message, else its error.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Bralera.Utils
{
    public static class SendYunMessage
    {
        /// <summary>The messages accepted so far: mobile and verify code.</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> getSMSCallBack(string mobile, string code)
        {
            if (!Regex.IsMatch(mobile ?? "", "^1[0-9]{10}$"))
                return new Dictionary<string, string> { ["Code"] = "MobileError", ["Message"] = "invalid mobile number" };
            lock (Sent)
                Sent.Add(new KeyValuePair<string, string>(mobile, code));
            return new Dictionary<string, string> { ["Code"] = "OK", ["Message"] = "OK" };
        }
    }
}
