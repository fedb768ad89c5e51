// Stand-in for the WeChat official-account API client (its WeChat Pay part): see WeChatPay.cs.
using System.Collections;
using Stubs.WeChat;

namespace Bralera.Utils
{
    public class WXAPI
    {
        public string AppId { get; }
        public string AppSecret { get; }

        public WXAPI(string appId, string appSecret)
        {
            AppId = appId;
            AppSecret = appSecret;
        }

        /// <summary>Places a JSAPI payment for the openId and answers the client's pay parameters.</summary>
        public Hashtable GetWXPayPackage(string mchId, string key, string body, string outTradeNo, int totalFee, string ip, string notifyUrl, string openId, string charset = "utf-8")
        {
            return WeChatPay.UnifiedOrder(AppId, mchId, key, body, outTradeNo, totalFee, ip, notifyUrl, openId, charset);
        }
    }
}
