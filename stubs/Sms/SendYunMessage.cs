// Stand-in for the second SMS gateway (the "Yun" messaging platform) sending verification codes:
// the message is recorded in Sent, not sent.
using System.Collections.Generic;
using Bralera.Messages;

namespace Bralera.Utils
{
    public static class SendYunMessage
    {
        /// <summary>(mobile, code) of every code "sent".</summary>
        public static readonly List<KeyValuePair<string, string>> Sent = new List<KeyValuePair<string, string>>();

        public static Dictionary<string, string> getSMSCallBack(string mobile, string code)
        {
            return SmsGateway.Send(Sent, mobile, code);
        }
    }
}
