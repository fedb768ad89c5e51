// Stand-in for the partner factory's CSS (the "Hongyuan" order system that pushes work orders to
// OLFactoryOrderHandler): answers its order queries from the orders it holds, records every call.
using System.Collections.Generic;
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
    }
}
