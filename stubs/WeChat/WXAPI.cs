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

        /// <summary>
        /// A unified order; answers what WeChat Pay returns for it: for NATIVE a code_url to show
        /// as a QR code, with the appid, nonce and prepay id.
        /// </summary>
        public Hashtable GetWXPayPackage_General(string appId, string key, string body, string outTradeNo, string attach, int totalFee,
            string ip, string notifyUrl, string openId, string tradeType, string charset)
        {
            var prepayId = "wx" + System.Guid.NewGuid().ToString("N");
            return new Hashtable
            {
                ["appid"] = appId ?? "",
                ["nonce_str"] = System.Guid.NewGuid().ToString("N").Substring(0, 16),
                ["prepay_id"] = prepayId,
                ["code_url"] = "weixin://wxpay/bizpayurl?pr=" + prepayId.Substring(2, 12)
            };
        }
    }
}
