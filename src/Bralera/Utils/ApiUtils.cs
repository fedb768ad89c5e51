using System;
using System.Linq;
using Bralera.Messages;
using Bralera.Web.WebAPI.API;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;
using Bralera.Models;
using Stubs.QQMap;
using System.Drawing;
using Bralera.Core;

namespace Bralera.Utils
{
    /// <summary>Small helpers the handlers share.</summary>
    public static class ApiUtils
    {
        private static readonly Random random = new Random();

        /// <summary>An id from the time: yyyyMMddHHmmssfff.</summary>
        public static string GenerateId(DateTime time)
        {
            return time.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>length random digits.</summary>
        public static string GetRandom(int length)
        {
            lock (random)
                return new string(Enumerable.Range(0, length).Select(i => (char)('0' + random.Next(10))).ToArray());
        }

        /// <summary>Text made safe to stand inside a JSON string (quotes, backslashes, line breaks escaped).</summary>
        public static string StringToJson(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        public static string GetGUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>Writes one row to app_error_log (as BaseHandler.logDB does).</summary>
        public static void logDB(string targetpage, string errorMsg, string stackTrace, string level)
        {
            BaseHandler.logDB(targetpage, errorMsg, stackTrace, level);
        }
    
        /// <summary>The distance in metres between two points (latitude, longitude in degrees).</summary>
        public static double GetDistance(double lat1, double lng1, double lat2, double lng2)
        {
            const double earthRadius = 6378137;
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin((rad(lat1) - rad(lat2)) / 2), 2)
                + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin((rad(lng1) - rad(lng2)) / 2), 2);
            return 2 * earthRadius * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>Whole minutes from start to end.</summary>
        public static int CalTimeMinutes(DateTime start, DateTime end)
        {
            return (int)(end - start).TotalMinutes;
        }

        public static double CalTimeSeconds(DateTime start, DateTime end)
        {
            return (end - start).TotalSeconds;
        }

        /// <summary>The time from start to end as text, e.g. 1天2小时3分钟4秒 (leading zero parts left out).</summary>
        public static string CalTime(DateTime start, DateTime end)
        {
            var span = end - start;
            var text = (span.Days > 0 ? span.Days + "天" : "")
                + (span.Days > 0 || span.Hours > 0 ? span.Hours + "小时" : "")
                + (span.TotalMinutes >= 1 ? span.Minutes + "分钟" : "");
            return text + Math.Max(span.Seconds, 0) + "秒";
        }

        /// <summary>The address at a position, from the map service.</summary>
        public static string GetAddressByLngLat(string lng, string lat)
        {
            return MapQQUtils.GetAddressByLngLat(lng, lat);
        }

        /// <summary>The text without its punctuation, symbols and white space.</summary>
        public static string FilterSpecial(string text)
        {
            return text == null ? null : new string(text.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>The caller's address: the first of X-Forwarded-For (set by a proxy), else the peer's.</summary>
        public static string GetIPAdress(HttpRequest request)
        {
            var forwarded = request.Headers["X-Forwarded-For"];
            return string.IsNullOrWhiteSpace(forwarded) ? request.UserHostAddress : forwarded.Split(',')[0].Trim();
        }

        /// <summary>The current request's caller address; "" outside a request.</summary>
        public static string GetClientIp()
        {
            return HttpContext.Current == null ? "" : GetIPAdress(HttpContext.Current.Request);
        }

        /// <summary>A random code of length digits, or digits and letters when letters is set.</summary>
        public static string Str_char(int length, bool letters)
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return new string(bytes.Select(b => chars[b % (letters ? chars.Length : 10)]).ToArray());
        }

        /// <summary>Whether the mobile is one of the numbers of the SMS whitelist (the digit runs of the setting); an empty mobile never is.</summary>
        public static bool InWhiteSheet(string sheet, string mobile)
        {
            return !string.IsNullOrEmpty(mobile) && Array.IndexOf(System.Text.RegularExpressions.Regex.Split(sheet, @"\D+"), mobile) >= 0;
        }

        /// <summary>A random code of length digits (e.g. to make an order number unique per payment).</summary>
        public static string RandomNumber(int length)
        {
            return Str_char(length, false);
        }

        /// <summary>"a,b" as the SQL list 'a','b' (for Cp.In), quotes doubled.</summary>
        public static string StringToDeleteSQLNoBrace(string list)
        {
            return string.Join(",", (list ?? "").Split(',').Select(v => "'" + v.Replace("'", "''") + "'"));
        }

        /// <summary>"a,b" as the SQL list ('a','b') (for "x in" + it), quotes doubled.</summary>
        public static string StringToDeleteSQL(string list)
        {
            return "(" + StringToDeleteSQLNoBrace(list) + ")";
        }

        /// <summary>The openid WeChat gives for a mini-program login code (null when it refuses the code), and its session key.</summary>
        public static string GetOpenIdInWxAppByCode(string code, out string sessionKey)
        {
            var session = GetModelOpenIdInWxAppByCode(code, out sessionKey);
            return (string)session["openid"];
        }

        /// <summary>WeChat's whole answer for a mini-program login code (openid, session_key, unionid or errcode, errmsg).</summary>
        public static JObject GetModelOpenIdInWxAppByCode(string code, out string sessionKey)
        {
            var session = JObject.FromObject(APIUtility.GetWXAppInstance("").JsCode2Session(code));
            sessionKey = (string)session["session_key"];
            return session;
        }

        /// <summary>
        /// The phone number data a mini program got from WeChat (phoneNumber, purePhoneNumber, …):
        /// encryptedData decrypted with the session key and iv (AES-128-CBC, all Base64); null when it does not decrypt.
        /// </summary>
        public static dynamic GetUserPhone(string sessionKey, string encryptedData, string iv)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = Convert.FromBase64String(sessionKey);
                    aes.IV = Convert.FromBase64String(iv);
                    var data = Convert.FromBase64String(encryptedData);
                    using (var decryptor = aes.CreateDecryptor())
                        return JObject.Parse(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length)));
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException || e is JsonException)
            {
                return null;
            }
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

        /// <summary>The location of an address (map geocoding), or null when the map does not know it.</summary>
        public static GeoLocation? GetGeoFromAddress(string region, string address)
        {
            var answer = JObject.Parse(QQMapService.Geocoder(address, region));
            if ((int)answer["status"] != 0)
                return null;
            var location = answer["result"]["location"];
            return new GeoLocation { lng = (double)location["lng"], lat = (double)location["lat"] };
        }

        /// <summary>"province,city,district" at a location (reverse geocoding), or null when the map does not know it.</summary>
        public static string GetCityNameFromGeo(double lng, double lat)
        {
            var answer = JObject.Parse(QQMapService.ReverseGeocoder(lat, lng));
            if ((int)answer["status"] != 0)
                return null;
            var part = answer["result"]["address_component"];
            return (string)part["province"] + "," + (string)part["city"] + "," + (string)part["district"];
        }
    
        private static readonly Random Rnd = new Random();

        private static string Pick(string alphabet, int length)
        {
            lock (Rnd)
                return new string(Enumerable.Range(0, Math.Max(length, 0)).Select(_ => alphabet[Rnd.Next(alphabet.Length)]).ToArray());
        }

        /// <summary>A random string (nonces): letters and digits, or digits only when type is 0; with symbols when useSymbols.</summary>
        public static string RandomString(int length, bool useSymbols, int type)
        {
            var alphabet = type == 0 ? "0123456789" : "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return Pick(useSymbols ? alphabet + "!@#$%^&*" : alphabet, length);
        }

        /// <summary>The numeric id of the organize with this code: its own when it exists, else the next free one.</summary>
        public static int GetOrganizeID(string organizeCode, string organizeName)
        {
            using (var db = Db.Context())
            {
                var own = db.Sql("select OrganizeID from sys_organize where OrganizeCode=@0", organizeCode).QuerySingle<int?>();
                return own ?? (db.Sql("select max(OrganizeID) from sys_organize").QuerySingle<int?>() ?? 0) + 1;
            }
        }

        /// <summary>The image file scaled to width × height.</summary>
        public static Image ReduceImage(string path, int width, int height)
        {
            using (var source = Image.FromFile(path))
                return new Bitmap(source, width, height);
        }

        /// <summary>
        /// The picture at url (a web address or a local file) cut to a circle of width x height;
        /// a plain grey circle when it cannot be read.
        /// </summary>
        public static Image CircleImage(string url, int width, int height)
        {
            Image source = null;
            try
            {
                if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    using (var client = new System.Net.WebClient())
                    using (var stream = new System.IO.MemoryStream(client.DownloadData(url)))
                        source = Image.FromStream(stream);
                else if (System.IO.File.Exists(url))
                    source = Image.FromFile(url);
            }
            catch (Exception e) when (e is System.Net.WebException || e is ArgumentException || e is OutOfMemoryException)
            {
                source = null;
            }
            var circle = new Bitmap(width, height);
            using (var g = Graphics.FromImage(circle))
            using (var path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                path.AddEllipse(0, 0, width, height);
                g.SetClip(path);
                if (source != null)
                    g.DrawImage(source, 0, 0, width, height);
                else
                    g.Clear(Color.LightGray);
            }
            source?.Dispose();
            return circle;
        }

        /// <summary>WeChat's whole answer to an agents' mini-program code (openid, session_key, unionid, or errcode and errmsg); error gets errmsg.</summary>
        public static dynamic GetMoreOpenIdAgentWxAppByCode(string code, ref string error)
        {
            return GetMoreOpenIdInMallWxAppByCode(code, ref error, AppSettingConfigGet.WxAgentAppId, AppSettingConfigGet.WxAgentAppSecret);
        }
    }
}
