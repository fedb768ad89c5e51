using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;

namespace Bralera.Utils
{
    /// <summary>Small helpers the handlers share.</summary>
    public static class ApiUtils
    {
        public static string GetGUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>Writes one row to app_error_log (as BaseHandler.logDB does).</summary>
        public static void logDB(string targetpage, string errorMsg, string stackTrace, string level)
        {
            BaseHandler.logDB(targetpage, errorMsg, stackTrace, level);
        }

        /// <summary>The caller's IP address; empty outside a request.</summary>
        public static string GetClientIp()
        {
            return HttpContext.Current?.Request.UserHostAddress ?? "";
        }

        /// <summary>A random string of length characters: digits, and letters too when letters is set.</summary>
        public static string Str_char(int length, bool letters)
        {
            var chars = letters ? "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ" : "0123456789";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            var text = new StringBuilder(length);
            foreach (var b in bytes)
                text.Append(chars[b % chars.Length]);
            return text.ToString();
        }

        /// <summary>
        /// The openid of a mall mini-program code (the app in appSettings MallWxAppID/MallWxAppSecret);
        /// see GetOpenIdInIOTWxAppByCode for the outputs.
        /// </summary>
        public static string GetOpenIdInMallWxAppByCode(string code, ref string request, ref string answer, ref string errcode, ref string errmsg, ref string unionId)
        {
            return GetOpenIdInIOTWxAppByCode(code, ZConfig.GetConfigString("MallWxAppID"), ZConfig.GetConfigString("MallWxAppSecret"),
                ref request, ref answer, ref errcode, ref errmsg, ref unionId);
        }

        /// <summary>
        /// The openid ("" when WeChat refuses the code) of a code of the given mini program. Outputs:
        /// what was asked (no secret), WeChat's answer, its errcode and errmsg, the user's unionid.
        /// </summary>
        public static string GetOpenIdInIOTWxAppByCode(string code, string appId, string secret, ref string request, ref string answer, ref string errcode, ref string errmsg, ref string unionId)
        {
            request = "jscode2session?appid=" + appId + "&js_code=" + code;
            answer = MiniProgram.JsCode2Session(appId, secret, code);
            var json = JObject.Parse(answer);
            errcode = (string)json["errcode"] ?? "";
            errmsg = (string)json["errmsg"] ?? "";
            unionId = (string)json["unionid"] ?? "";
            return (string)json["openid"] ?? "";
        }

        /// <summary>
        /// WeChat's whole answer to a mini-program code (openid, session_key, unionid, or errcode and
        /// errmsg); without appId the mall app of appSettings. error gets WeChat's errmsg.
        /// </summary>
        public static dynamic GetMoreOpenIdInMallWxAppByCode(string code, ref string error, string appId, string secret)
        {
            if (string.IsNullOrEmpty(appId))
            {
                appId = ZConfig.GetConfigString("MallWxAppID");
                secret = ZConfig.GetConfigString("MallWxAppSecret");
            }
            var json = JObject.Parse(MiniProgram.JsCode2Session(appId, secret, code));
            error = (string)json["errmsg"] ?? "";
            return json;
        }

        /// <summary>
        /// The user's phone data (phoneNumber, purePhoneNumber, countryCode, watermark) decrypted from
        /// getPhoneNumber's encryptedData with the session_key (AES-128-CBC); null when it does not decrypt.
        /// </summary>
        public static dynamic GetUserPhone(string sessionKey, string encryptedData, string iv)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    var data = Convert.FromBase64String(encryptedData);
                    var plain = aes.CreateDecryptor(Convert.FromBase64String(sessionKey), Convert.FromBase64String(iv)).TransformFinalBlock(data, 0, data.Length);
                    return JObject.Parse(Encoding.UTF8.GetString(plain));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
