// Stand-in for the payment aggregator's order API (Zephyr.Utils.YLPay): places nothing on the
// network; each order is recorded in Orders and stays unpaid (no payment ever reaches it).
using System.Collections.Generic;

namespace Zephyr.Utils.YLPay
{
    public static class YLPay
    {
        /// <summary>An order placed with the aggregator.</summary>
        public class Order
        {
            public string BusinessNo;
            public string OutTradeNo;
            public int TotalFee;
            public string Body;
        }

        public static readonly List<Order> Orders = new List<Order>();

        /// <summary>
        /// Places a QR-code order of totalFee (in fen) for channel ("up"/"down" account); status "0"
        /// with the code to scan, or "1" with why not.
        /// </summary>
        public static OrderResponse PlaceOrder(string channel, string businessNo, string outTradeNo, int totalFee, string body, string clientIp, string notifyUrl)
        {
            if (string.IsNullOrEmpty(outTradeNo) || totalFee <= 0)
                return new OrderResponse { status = "1", message = "invalid order: out_trade_no and total_fee are required" };
            lock (Orders)
                Orders.Add(new Order { BusinessNo = businessNo, OutTradeNo = outTradeNo, TotalFee = totalFee, Body = body });
            return new OrderResponse { status = "0", message = "SUCCESS", out_trade_no = outTradeNo, code_url = "ylpay://pay/" + outTradeNo };
        }
    }
}
