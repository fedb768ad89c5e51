// Stand-in for the partner factory's CSS (the "Hongyuan" order system that pushes work orders to
// OLFactoryOrderHandler; also its on-site check-in push: PostPunchCard answers state 1, or 0 and
// why): answers its order queries from the orders it holds; and for the WeChat shop's API it posts
// to (UserHandler.ashx?api=CustomerIntegral&Mobile=…: the shop's points of a mobile): answers from
// ShopPoints. Orders and ShopPoints hold what a test adds and what stubs/data/factory-orders.txt
// and shop-points.txt list (EntryFile).
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Bralera.Models
{
    public class OLWorkOrder
    {
        /// <summary>The orders the factory's system knows: order number → its order record as JSON.</summary>
        public static readonly Dictionary<string, string> Orders = new Dictionary<string, string>();

        /// <summary>A line: order number, the order record as JSON.</summary>
        static readonly EntryFile<string> OrderFile = new EntryFile<string>("factory-orders.txt", 2, f =>
        {
            JObject.Parse(f[1]);
            Orders[f[0]] = f[1];
            return f[0];
        }, no => Orders.Remove(no));

        /// <summary>The factory's record of the order (e.g. buy_date), or null when it has none.</summary>
        public dynamic PostQueryOrderInfo(string orderNumber)
        {
            lock (Orders)
            {
                OrderFile.Refresh();
                return orderNumber != null && Orders.TryGetValue(orderNumber, out var json) ? JObject.Parse(json) : null;
            }
        }

        public static readonly Dictionary<string, int> ShopPoints = new Dictionary<string, int>();

        /// <summary>A line: mobile, points.</summary>
        static readonly EntryFile<string> PointFile = new EntryFile<string>("shop-points.txt", 2, f =>
        {
            ShopPoints[f[0]] = int.Parse(f[1]);
            return f[0];
        }, mobile => ShopPoints.Remove(mobile));

        /// <summary>Posts data to url; the answer's body ("" for an api the shop does not have).</summary>
        public static string PostData(string data, string url)
        {
            var question = url.IndexOf('?') < 0 ? "" : url.Substring(url.IndexOf('?') + 1);
            var query = HttpUtility.ParseQueryString(question);
            if (query["api"] != "CustomerIntegral")
                return "";
            int points;
            lock (ShopPoints)
            {
                PointFile.Refresh();
                ShopPoints.TryGetValue(query["Mobile"] ?? "", out points);
            }
            return "{\"JiFen\":" + points + "}";
        }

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
            result["state"] = 1;
            result["content"] = "打卡成功";
            return expando;
        }
    }
}
