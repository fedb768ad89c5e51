using System;
using System.Linq;
using Bralera.Messages;
using Bralera.Web.WebAPI.API;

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
    }
}
