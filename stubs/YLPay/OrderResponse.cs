// Stand-in for the payment aggregator's order answer (see YLPay.cs).
namespace Zephyr.Utils.YLPay
{
    public class OrderResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public string out_trade_no { get; set; }
        public string code_url { get; set; }
        public decimal? PayMoney { get; set; }
        public string PayDescription { get; set; }
    }
}
