// Stand-in for the WeChat mini-program platform: the server API (sns/jscode2session, subscribe
// messages) and, for tests, what the WeChat client on the phone gives (wx.login codes, the
// encrypted phone number), and the codes listed in stubs/data/wechat-codes.txt (EntryFile). Codes
// are one-time and belong to one app; a message is recorded in Messages, not sent. Answers are the
// platform's JSON text.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs.WeChat
{
    public static class MiniProgram
    {
        private class User
        {
            public string AppId, OpenId, UnionId, SessionKey;
        }

        private static readonly Dictionary<string, User> Codes = new Dictionary<string, User>();
        private static readonly Dictionary<string, User> Sessions = new Dictionary<string, User>();
        private static readonly EntryFile<string> CodeFile = new EntryFile<string>("wechat-codes.txt", 4, f =>
        {
            Codes[f[1]] = new User { AppId = f[0], OpenId = f[2], UnionId = f[3] };
            return f[1];
        }, code => Codes.Remove(code));

        /// <summary>Subscribe messages accepted: app, openid, template and data (JSON).</summary>
        public static readonly List<string[]> Messages = new List<string[]>();

        /// <summary>wx.login on the phone: a new one-time code of this user of the app.</summary>
        public static string Login(string appId, string openId, string unionId = null)
        {
            var code = Guid.NewGuid().ToString("N");
            lock (Codes)
                Codes[code] = new User { AppId = appId, OpenId = openId, UnionId = unionId };
            return code;
        }

        /// <summary>GET sns/jscode2session: the user's openid, unionid and a new session_key.</summary>
        public static string JsCode2Session(string appId, string secret, string code)
        {
            lock (Codes)
            {
                CodeFile.Refresh();
                if (string.IsNullOrEmpty(appId))
                    return Error(41002, "appid missing");
                if (string.IsNullOrEmpty(secret))
                    return Error(41004, "appsecret missing");
                if (string.IsNullOrEmpty(code))
                    return Error(41008, "missing code");
                if (!Codes.TryGetValue(code, out var user) || user.AppId != appId)
                    return Error(40029, "invalid code");
                if (user.SessionKey != null)
                    return Error(40163, "code been used");
                user.SessionKey = Convert.ToBase64String(Bytes(16));
                Sessions[user.AppId + "/" + user.OpenId] = user;
                var answer = new JObject { ["session_key"] = user.SessionKey, ["openid"] = user.OpenId };
                if (!string.IsNullOrEmpty(user.UnionId))
                    answer["unionid"] = user.UnionId;
                return answer.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        /// <summary>
        /// getPhoneNumber on the phone: the user's number encrypted with his current session_key
        /// (AES-128-CBC, PKCS#7) as { encryptedData, iv }; null before his first session.
        /// </summary>
        public static string[] GetPhoneNumber(string appId, string openId, string phone)
        {
            User user;
            lock (Codes)
                if (!Sessions.TryGetValue(appId + "/" + openId, out user))
                    return null;
            var plain = new JObject
            {
                ["phoneNumber"] = phone,
                ["purePhoneNumber"] = phone,
                ["countryCode"] = "86",
                ["watermark"] = new JObject { ["timestamp"] = DateTimeOffset.Now.ToUnixTimeSeconds(), ["appid"] = appId }
            };
            var iv = Bytes(16);
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                var data = Encoding.UTF8.GetBytes(plain.ToString(Newtonsoft.Json.Formatting.None));
                var cipher = aes.CreateEncryptor(Convert.FromBase64String(user.SessionKey), iv).TransformFinalBlock(data, 0, data.Length);
                return new[] { Convert.ToBase64String(cipher), Convert.ToBase64String(iv) };
            }
        }

        /// <summary>POST cgi-bin/message/subscribe/send: errcode 0 and a msgid when taken.</summary>
        public static string SendSubscribeMessage(string appId, string secret, string openId, string templateId, IDictionary<string, string> data)
        {
            lock (Codes)
            {
                if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(secret))
                    return Error(41002, "appid or appsecret missing");
                if (string.IsNullOrEmpty(openId))
                    return Error(40003, "invalid openid");
                if (string.IsNullOrEmpty(templateId))
                    return Error(40037, "invalid template_id");
                var fields = new JObject();
                foreach (var item in data ?? new Dictionary<string, string>())
                    fields[item.Key] = new JObject { ["value"] = item.Value };
                Messages.Add(new[] { appId, openId, templateId, fields.ToString(Newtonsoft.Json.Formatting.None) });
                return new JObject { ["errcode"] = 0, ["errmsg"] = "ok", ["msgid"] = Messages.Count }.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        private static string Error(int code, string message)
        {
            return new JObject { ["errcode"] = code, ["errmsg"] = message }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }
    }
}
