// Stands in for the relay to another copy of this API (its MicroAPI handlers at the setting
// InternatAddress), used when the setting UseNetPort is "1". Nothing goes over the network: every
// call is recorded in Calls, and its answer is what Remote (the other copy) gives; with no other
// copy set, nothing comes back (an empty answer).
using System;
using System.Collections.Generic;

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

        /// <summary>The other copy of the API: (method, url, form data) to its answer.</summary>
        public static Func<string, string, string, string> Remote;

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
            return Remote?.Invoke(method, url, data) ?? "";
        }
    }
}
