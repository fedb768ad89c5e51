// Stand-in for the WeChat mini-program sign-in (wx.login on the phone, jscode2session on the
// server). A code exists once a user signed in on a phone (Login) and can be exchanged once, as
// with WeChat; Code2Session answers WeChat's JSON and records each call in Calls.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Stubs.WeChat
{
    public static class WxMiniProgram
    {
        private static readonly Dictionary<string, string[]> Codes = new Dictionary<string, string[]>();

        /// <summary>The exchanges asked for: (appid, code).</summary>
        public static readonly List<KeyValuePair<string, string>> Calls = new List<KeyValuePair<string, string>>();

        /// <summary>A user of the app signs in on his phone: WeChat hands the app this code.</summary>
        public static void Login(string appId, string code, string openId, string unionId)
        {
            lock (Codes)
                Codes[appId + "\n" + code] = new[] { openId, unionId };
        }

        /// <summary>jscode2session: openid, session_key (and unionid), or errcode 40029 for an unknown or used code.</summary>
        public static string Code2Session(string appId, string secret, string jsCode)
        {
            string[] user;
            lock (Codes)
            {
                Calls.Add(new KeyValuePair<string, string>(appId, jsCode));
                if (!Codes.TryGetValue(appId + "\n" + jsCode, out user))
                    return new JObject { ["errcode"] = 40029, ["errmsg"] = "invalid code" }.ToString(Newtonsoft.Json.Formatting.None);
                Codes.Remove(appId + "\n" + jsCode);
            }
            var answer = new JObject { ["openid"] = user[0], ["session_key"] = System.Guid.NewGuid().ToString("N") };
            if (!string.IsNullOrEmpty(user[1]))
                answer["unionid"] = user[1];
            return answer.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
