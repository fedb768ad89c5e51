// Stand-in for the relay to another copy of this API (and other HTTP partners): records each
// request instead of sending it. No other copy answers here, so the reply is empty.
using System.Collections.Generic;

namespace Bralera.Utils
{
    public static class WebRequestHelper
    {
        /// <summary>The requests made: the URL and the form data posted.</summary>
        public static readonly List<KeyValuePair<string, string>> Posts = new List<KeyValuePair<string, string>>();

        public static string PostData(string data, string url)
        {
            lock (Posts)
                Posts.Add(new KeyValuePair<string, string>(url, data));
            return "";
        }
    }
}
