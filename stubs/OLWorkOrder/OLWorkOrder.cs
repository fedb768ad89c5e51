// Stand-in for the partner systems OLWorkOrder posts to; here the WeChat shop's API
// (UserHandler.ashx?api=CustomerIntegral&Mobile=…: the shop's points of a mobile). Records every
// post in Posts and answers from the shop's points in ShopPoints (which a test fills).
using System;
using System.Collections.Generic;
using System.Web;

namespace Bralera.Models
{
    public class OLWorkOrder
    {
        public static readonly Dictionary<string, int> ShopPoints = new Dictionary<string, int>();
        /// <summary>(url, data) of every post.</summary>
        public static readonly List<KeyValuePair<string, string>> Posts = new List<KeyValuePair<string, string>>();

        /// <summary>Posts data to url; the answer's body ("" for an api the shop does not have).</summary>
        public static string PostData(string data, string url)
        {
            lock (Posts)
                Posts.Add(new KeyValuePair<string, string>(url, data));
            var question = url.IndexOf('?') < 0 ? "" : url.Substring(url.IndexOf('?') + 1);
            var query = HttpUtility.ParseQueryString(question);
            if (query["api"] != "CustomerIntegral")
                return "";
            ShopPoints.TryGetValue(query["Mobile"] ?? "", out var points);
            return "{\"JiFen\":" + points + "}";
        }
    }
}
