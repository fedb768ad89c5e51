// Stand-in for the partner factory's CSS (also its on-site check-in push: PostPunchCard records each
// check-in in PunchCards and answers state 1, or 0 and why) (the "Hongyuan" order system that pushes work orders to
// OLFactoryOrderHandler): answers its order queries from the orders it holds, records every call;
// and for the WeChat shop's API it posts to (UserHandler.ashx?api=CustomerIntegral&Mobile=…: the
// shop's points of a mobile): records every post in Posts, answers from ShopPoints (a test fills it).
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    public class OLWorkOrder
    {
        /// <summary>The orders the factory's system knows: order number → its order record as JSON.</summary>
        public static readonly Dictionary<string, string> Orders = new Dictionary<string, string>();

        /// <summary>The order numbers asked for, in order.</summary>
        public static readonly List<string> Queries = new List<string>();

        /// <summary>The factory's record of the order (e.g. buy_date), or null when it has none.</summary>
        public dynamic PostQueryOrderInfo(string orderNumber)
        {
            lock (Queries)
            {
                Queries.Add(orderNumber);
                return orderNumber != null && Orders.TryGetValue(orderNumber, out var json) ? JObject.Parse(json) : null;
            }
        }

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

        public static readonly List<string[]> PunchCards = new List<string[]>();

        /// <summary>location "lng,lat", the factory's order number, the worker, a remark, the token.</summary>
        public dynamic PostPunchCard(string location, string factoryOrderNo, string workerName, string remark, string token)
        {
            var expando = new System.Dynamic.ExpandoObject();
            var result = (IDictionary<string, object>)expando;
            if (string.IsNullOrEmpty(factoryOrderNo) || string.IsNullOrEmpty(token))
            {
                result["state"] = 0;
                result["content"] = "工单号或令牌为空";
                return expando;
            }
            lock (PunchCards)
                PunchCards.Add(new[] { location, factoryOrderNo, workerName, remark });
            result["state"] = 1;
            result["content"] = "打卡成功";
            return expando;
        }
    }
}
