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

        /// <summary>A GET of url with the query data; recorded like PostData.</summary>
        public static string GetData(string data, string url)
        {
            return PostData(data, url);
        }

        /// <summary>A GET of a picture; recorded like PostData.</summary>
        public static string GetDataPic(string data, string url)
        {
            return PostData(data, url);
        }
    }
}
