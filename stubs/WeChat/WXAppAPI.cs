// Stand-in for the WeChat mini-program server API client: login codes (jscode2session, answered by
// MiniProgram.cs), mini-program code images, and its WeChat Pay part (see WeChatPay.cs). Records every call.
using System.Collections;
using Stubs.WeChat;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Bralera.WeChat.MP.app
{
    public class WXAppAPI
    {
        public string AppId { get; }
        public string AppSecret { get; }

        public WXAppAPI(string appId, string appSecret)
        {
            AppId = appId;
            AppSecret = appSecret;
        }

        /// <summary>Places a mini-program payment for the openId and answers the client's pay parameters.</summary>
        public Hashtable GetWXPayPackage(string mchId, string key, string body, string outTradeNo, int totalFee, string ip, string notifyUrl, string openId, string charset = "utf-8")
        {
            return WeChatPay.UnifiedOrder(AppId, mchId, key, body, outTradeNo, totalFee, ip, notifyUrl, openId, charset);
        }
        /// <summary>"method AppId argument…" of every call.</summary>
        public static readonly List<string> Calls = new List<string>();

        /// <summary>The user's openid, unionid and session_key for a login code (usable once), or errcode and errmsg (MiniProgram answers).</summary>
        public Dictionary<string, string> JsCode2Session(string code)
        {
            var answer = Newtonsoft.Json.Linq.JObject.Parse(MiniProgram.JsCode2Session(AppId, AppSecret, code));
            var result = new Dictionary<string, string>();
            foreach (var field in answer.Properties())
                result[field.Name] = (string)field.Value;
            return result;
        }

        /// <summary>The code image that opens page with scene: here the bits of "page?scene" drawn as 4-pixel modules.</summary>
        public Image GetWXACodeUnlimited(string page, string scene)
        {
            lock (Calls)
                Calls.Add("getwxacodeunlimit " + AppId + " " + page + " " + scene);
            var bytes = Encoding.UTF8.GetBytes(page + "?" + scene);
            var side = 1;
            while (side * side < bytes.Length * 8)
                side++;
            var image = new Bitmap(side * 4, side * 4);
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                for (var i = 0; i < bytes.Length * 8; i++)
                    if ((bytes[i / 8] >> (7 - i % 8) & 1) == 1)
                        g.FillRectangle(Brushes.Black, i % side * 4, i / side * 4, 4, 4);
            }
            return image;
        }

        public Image GetWXACodeUnlimited(string scene) => GetWXACodeUnlimited("", scene);
    }
}
