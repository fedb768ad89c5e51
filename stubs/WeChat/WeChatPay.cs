// Stand-in for WeChat Pay (unified order, JSAPI / mini-program payment): places the order here,
// records it, and answers the parameters the client's wx.requestPayment takes. Nothing is sent;
// an order stays unpaid (Paid is false) unless a test sets it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.WeChat
{
    /// <summary>One order placed with the stand-in.</summary>
    public class WeChatPayOrder
    {
        public string AppId, MchId, Body, OutTradeNo, SpbillCreateIp, NotifyUrl, OpenId, PrepayId, Charset;
        public int TotalFee;
        public bool Paid;
    }

    public static class WeChatPay
    {
        private static readonly List<WeChatPayOrder> orders = new List<WeChatPayOrder>();
        private static int sequence;

        /// <summary>The orders placed so far, oldest first.</summary>
        public static IList<WeChatPayOrder> Orders
        {
            get { lock (orders) return orders.ToList(); }
        }

        /// <summary>
        /// Places a JSAPI order and answers appId, timeStamp, nonceStr, package (prepay_id=…),
        /// signType and paySign (MD5 of the sorted fields and the merchant key, upper case).
        /// </summary>
        public static Hashtable UnifiedOrder(string appId, string mchId, string key, string body, string outTradeNo, int totalFee,
            string ip, string notifyUrl, string openId, string charset)
        {
            var order = new WeChatPayOrder
            {
                AppId = appId, MchId = mchId, Body = body, OutTradeNo = outTradeNo, TotalFee = totalFee,
                SpbillCreateIp = ip, NotifyUrl = notifyUrl, OpenId = openId, Charset = charset ?? "utf-8"
            };
            lock (orders)
            {
                order.PrepayId = "wx" + DateTime.Now.ToString("yyyyMMddHHmmss") + (++sequence).ToString("D6");
                orders.Add(order);
            }
            var fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["appId"] = appId ?? "",
                ["timeStamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(),
                ["nonceStr"] = Guid.NewGuid().ToString("N"),
                ["package"] = "prepay_id=" + order.PrepayId,
                ["signType"] = "MD5"
            };
            var text = string.Join("&", fields.Select(f => f.Key + "=" + f.Value)) + "&key=" + key;
            string sign;
            using (var md5 = MD5.Create())
                sign = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
            var answer = new Hashtable();
            foreach (var f in fields)
                answer[f.Key] = f.Value;
            answer["paySign"] = sign;
            return answer;
        }
    }
}
