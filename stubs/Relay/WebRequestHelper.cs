// Stands in for the outside HTTP services the handlers post to: the privacy-number platforms (AXB
// bindings at the number pool, virtual numbers bound/unbound/dialled at AccessUrl), and the relay to
// another copy of this API (its MicroAPI handlers at the setting InternatAddress), used when the
// setting UseNetPort is "1". Nothing goes over the network: every call is recorded in Calls; the
// relay answers nothing (an empty answer), there being no other copy.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Bralera.Utils
{
    public static class WebRequestHelper
    {
        public class Call
        {
            public string Method;
            public string Url;
            public string Data;
        }

        public static readonly List<Call> Calls = new List<Call>();

        /// <summary>GET url?data; the answer's text.</summary>
        public static string GetData(string data, string url)
        {
            return Send("GET", data, url);
        }

        /// <summary>POST of the form data to url; the answer's text.</summary>
        public static string PostData(string data, string url)
        {
            return Send("POST", data, url);
        }

        private static string Send(string method, string data, string url)
        {
            lock (Calls)
                Calls.Add(new Call { Method = method, Url = url, Data = data });
            return "";
        }

        static readonly Dictionary<string, string> VirtualNumbers = new Dictionary<string, string>();
        static long nextDid = 5000;

        static void Record(string url, string data)
        {
            lock (Calls)
                Calls.Add(new Call { Method = "POST", Url = url, Data = data });
        }

        static string Answer(object code, string message, JObject result = null) =>
            new JObject { ["code"] = JToken.FromObject(code), ["message"] = message, ["result"] = result }.ToString(Newtonsoft.Json.Formatting.None);

        static JObject Parse(string data)
        {
            try { return JObject.Parse(data ?? ""); }
            catch (Newtonsoft.Json.JsonReaderException) { return new JObject(); }
        }

        /// <summary>
        /// The AXB number pool: changes the bound number B or extends a binding (signed requests) of a
        /// binding it holds: an AXB binding (AlibabaCloud stand-in; tel_binded must be its B) or a
        /// number bound here by bindnum.
        /// </summary>
        public static string PostJsonDataMobile(string data, string url)
        {
            Record(url, data);
            var body = Parse(data);
            foreach (var field in new[] { "sign", "bind_id", "ts", "corp_key" })
            {
                if (string.IsNullOrEmpty((string)body[field]))
                    return Answer("10001", "missing parameter " + field);
            }
            var update = url.EndsWith("/update_tel_binded");
            if (update && string.IsNullOrEmpty((string)body["tel_update"]))
                return Answer("10001", "missing parameter tel_update");
            var id = (string)body["bind_id"];
            bool known;
            lock (VirtualNumbers)
                known = VirtualNumbers.ContainsKey(id);
            known = known || AlibabaCloud.SDK.Dyplsapi20170525.Client.Holds(id, update ? (string)body["tel_binded"] : null, update ? (string)body["tel_update"] : null);
            return known ? Answer("0", "success") : Answer("10004", "binding not found");
        }

        /// <summary>The virtual-number platform: bindnum gives a number (did) for bind_number, unbindnum frees it, dial calls through it.</summary>
        public static string PostVirtualTel(string data, string url, string agentId, string nonce, string timestamp, string sign)
        {
            Record(url, data);
            if (string.IsNullOrEmpty(agentId) || string.IsNullOrEmpty(sign))
                return Answer(401, "unauthorized");
            var body = Parse(data);
            lock (VirtualNumbers)
            {
                if (url.EndsWith("/bindnum") && !url.EndsWith("/unbindnum"))
                {
                    var did = "0571" + (++nextDid).ToString().PadLeft(7, '0');
                    VirtualNumbers[did] = (string)body["bind_number"];
                    return Answer(0, "success", new JObject { ["did"] = did });
                }
                var known = body["did"] != null && VirtualNumbers.ContainsKey((string)body["did"]);
                if (url.EndsWith("/unbindnum") && known)
                    VirtualNumbers.Remove((string)body["did"]);
                return known ? Answer(0, "success") : Answer(404, "number not bound");
            }
        }

        /// <summary>A GET of a picture; recorded like PostData.</summary>
        public static string GetDataPic(string data, string url)
        {
            return PostData(data, url);
        }
    }
}
