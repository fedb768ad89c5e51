// Stand-in for the second SMS gateway (cloud message platform): records each message, sends nothing.
using System.Collections.Generic;

namespace Bralera.Utils
{
    public static class SendYunMessage
    {
        /// <summary>The messages asked for, in order: the mobile and the code.</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> getSMSCallBack(string mobile, string code)
        {
            lock (Sent)
                Sent.Add(new KeyValuePair<string, string>(mobile, code));
            return new Dictionary<string, string> { { "Code", string.IsNullOrEmpty(mobile) ? "ERROR" : "OK" } };
        }
    }
}
