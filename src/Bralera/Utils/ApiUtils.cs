using System;
using System.Security.Cryptography;
using System.Web;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Stubs.QQMap;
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
    
        /// <summary>The address of the client of the current request ("" outside a request).</summary>
        public static string GetClientIp()
        {
            var context = HttpContext.Current;
            return context == null ? "" : context.Request.UserHostAddress ?? "";
        }

        /// <summary>A random string of the length: digits, or digits and letters.</summary>
        public static string Str_char(int length, bool withLetters)
        {
            const string chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            var range = withLetters ? chars.Length : 10;
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            var result = new char[length];
            for (int i = 0; i < length; i++)
                result[i] = chars[bytes[i] % range];
            return new string(result);
        }

        /// <summary>
        /// Exchanges a mall mini-program sign-in code with WeChat (jscode2session) and returns the
        /// openid ("" when WeChat refuses the code; its message then goes to nick). openId,
        /// sessionKey and unionId get what WeChat answered; the mini program tells no head image.
        /// </summary>
        public static string GetOpenIdInMallWxAppByCode(string code, ref string nick, ref string openId, ref string sessionKey, ref string headImgUrl, ref string unionId)
        {
            var answer = JObject.Parse(WxMiniProgram.Code2Session(ZConfig.GetConfigString("MallWxAppID"), ZConfig.GetConfigString("MallWxAppSecret"), code));
            if (answer["errcode"] != null && (int)answer["errcode"] != 0)
            {
                nick = (string)answer["errmsg"];
                return "";
            }
            openId = (string)answer["openid"] ?? "";
            sessionKey = (string)answer["session_key"] ?? "";
            unionId = (string)answer["unionid"] ?? "";
            headImgUrl = "";
            return openId;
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
    }
}
