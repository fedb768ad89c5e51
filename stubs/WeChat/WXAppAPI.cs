// Stand-in for the WeChat mini-program and WeChat Pay APIs: draws a mini-program code for the
// scene asked (a pattern of its hash), makes a JSAPI pay package for an order that stays unpaid,
// and records every call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Bralera.WeChat.MP.app
{
    public class WXAppAPI
    {
        /// <summary>What was asked, in order: the operation and its arguments.</summary>
        public static readonly List<string> Calls = new List<string>();

        public WXAppAPI(string appId, string appSecret)
        {
            AppId = appId;
            AppSecret = appSecret;
        }

        public string AppId { get; }
        public string AppSecret { get; }

        static void Record(string call)
        {
            lock (Calls)
                Calls.Add(call);
        }

        static string Md5(string text) =>
            string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));

        public Image GetWXACodeUnlimited(string scene) => GetWXACodeUnlimited("", scene);

        /// <summary>The unlimited mini-program code of the page with the scene: a 21×21 grid drawn from their hash.</summary>
        public Image GetWXACodeUnlimited(string page, string scene)
        {
            Record("GetWXACodeUnlimited " + AppId + " " + page + " " + scene);
            var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(AppId + "|" + page + "|" + scene));
            const int cells = 21, size = 10;
            var image = new Bitmap(cells * size, cells * size);
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                for (int i = 0; i < cells * cells; i++)
                {
                    if ((hash[i % hash.Length] >> (i % 8) & 1) == 1)
                        g.FillRectangle(Brushes.Black, i % cells * size, i / cells * size, size, size);
                }
            }
            return image;
        }

        /// <summary>
        /// Places a JSAPI order and answers the package the mini program pays with; the order stays
        /// unpaid (nothing is charged here).
        /// </summary>
        public Hashtable GetWXPayPackage(string mchId, string key, string body, string outTradeNo, int totalFee, string ip, string notifyUrl, string openId, string charset)
        {
            Record("GetWXPayPackage " + mchId + " " + outTradeNo + " " + totalFee + " " + openId + " " + notifyUrl);
            var package = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["appId"] = AppId ?? "",
                ["timeStamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                ["nonceStr"] = Guid.NewGuid().ToString("N"),
                ["package"] = "prepay_id=wx" + Md5(mchId + outTradeNo + totalFee).Substring(0, 24).ToLower(),
                ["signType"] = "MD5"
            };
            var paySign = Md5(string.Join("&", package.Select(p => p.Key + "=" + p.Value)) + "&key=" + key);
            var table = new Hashtable();
            foreach (var p in package)
                table[p.Key] = p.Value;
            table["paySign"] = paySign;
            return table;
        }
    }
}
