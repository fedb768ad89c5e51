/*
 * A base HTTP handler that routes each request to virtual GET or POST hooks, records the exchange
 * in an app_posterror_log entry, and offers signature and parameter-check helpers to subclasses.
 * ProcessRequest reads the "api" value, captures the query string or raw body as the logged
 * request, and passes control to HandleHttpGET or HandleHttpPOST. A non-empty reply or any
 * exception is then written through app_posterror_logService.logDB. Subclasses call checkParam or
 * checkParamPost, which gather the named values into a Hashtable for checkSign. checkSign builds a
 * sorted key=value string, appends a fixed secret, takes the MD5 hash and compares it with the
 * caller's sign.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Security;
using Bralera.Utils;
using Zephyr.Models;

namespace Bralera.Web.WebAPI.API
{
    public class MallKingDeeBaseHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            string apiKey = context.Request["api"];
            if (string.IsNullOrEmpty(apiKey))
            {
                // Returns before a log entry exists, so requests without an api key are never
                // logged.
                APIUtility.AjaxFail("-1", "No api Key Found!", HttpStatusCode.NotFound, context);
                return;
            }
            // Created outside the try so the catch block can fill in the same entry.
            app_posterror_log log = new app_posterror_log();
            try
            {
                string json = string.Empty;
                // The declaring type is the base handler even when a subclass is running, e.g.
                // "MallKingDeeBaseHandler.GET.order" for api=order.
                log.targetpage = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + context.Request.HttpMethod + "." + apiKey;
                log.RequestDate = DateTime.Now;
                if (context.Request.HttpMethod.ToLower() == "get")
                {
                    log.Request = getReqJson(context);//保存提交的值
                    string sign = context.Request["sign"];
                    json = HandleHttpGET(apiKey, context, sign);
                }
                else if (context.Request.HttpMethod.ToLower() == "post")
                {
                    string strJson = getJson(context);//保存提交的值
                    log.Request = strJson;
                    json = HandleHttpPOST(apiKey, context, strJson);
                }
                else
                {
                    // json stays empty here, so the check below returns and nothing is logged.
                    APIUtility.AjaxFail("-1", "Http Method Not Supported!", HttpStatusCode.NotAcceptable, context);
                }
                // An empty hook result skips logging entirely; the default hooks return a
                // non-empty failure string, so they are logged.
                if (string.IsNullOrEmpty(json))
                {
                    return;
                }
                log.Response = json;
                log.ResponseDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                log.errortime = DateTime.Now;
                log.errormessage = ex.Message;
                log.stacktrace = ex.StackTrace;
                // The string returned by AjaxFailReturn is kept as the logged response.
                log.Response = APIUtility.AjaxFailReturn("0", "系统错误:" + ex.Message, HttpStatusCode.ExpectationFailed, context);
                log.ResponseDate = DateTime.Now;
            }
            // Reached only after a non-empty response or a caught exception.
            app_posterror_logService.logDB(log);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Keys come from the query string, but each value is read through the general Request
        /// indexer.
        /// </summary>
        protected string getReqJson(HttpContext context)
        {
            NameValueCollection queryString = context.Request.QueryString;
            IDictionary<string, object> jsonObj = new ExpandoObject();
            foreach (var key in queryString)
            {
                string reqValue = context.Request[key.ToString()];
                jsonObj[key.ToString()] = reqValue;
            }
            return JsonConvert.SerializeObject(jsonObj);
        }

        /// <summary>
        /// Appending seven zeros turns seconds into ticks, e.g. "60" becomes 600000000 ticks, which
        /// is 60 seconds added to the epoch in local time. Non-numeric input throws from
        /// long.Parse.
        /// </summary>
        protected static DateTime GetTimeByStamp(string timeStamp)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }
        /// <summary>
        /// Duration makes the result absolute, so argument order does not matter. Values 90 seconds
        /// apart give 1.5 for "minute"; an unknown unit also yields minutes.
        /// </summary>
        protected static double DateDiff(DateTime DateTime1, DateTime DateTime2, string timeType = "minute")
        {
            double dateDiff = 0;
            TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
            TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
            TimeSpan ts = ts1.Subtract(ts2).Duration();
            switch (timeType)
            {
                case "day":
                    dateDiff = ts.TotalDays;
                    break;
                case "hour":
                    dateDiff = ts.TotalHours;
                    break;
                case "minute":
                    dateDiff = ts.TotalMinutes;
                    break;
                case "second":
                    dateDiff = ts.TotalSeconds;
                    break;
                case "millisecond":
                    dateDiff = ts.TotalMilliseconds;
                    break;
                default:
                    dateDiff = ts.TotalMinutes;
                    break;
            }
            return dateDiff;
        }
        /// <summary>
        /// Reads the whole body as UTF-8, strips surrounding double quotes and removes every
        /// backslash, including any inside values. A quoted, escaped body such as "{\"a\":1}"
        /// becomes {"a":1}.
        /// </summary>
        public string getJson(HttpContext context)
        {
            byte[] requestStream = new byte[context.Request.InputStream.Length];
            context.Request.InputStream.Read(requestStream, 0, (int)context.Request.InputStream.Length);
            string json = System.Text.Encoding.UTF8.GetString(requestStream);
            return json.TrimStart('"').TrimEnd('"').Replace("\\", "");
        }

        /// <summary>
        /// Http Get Method
        /// </summary>
        protected virtual string HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            // Subclasses override this; the default reply is non-empty, so it still gets logged.
            return APIUtility.AjaxFailReturn("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }

        /// <summary>
        /// Http Post Method
        /// </summary>
        protected virtual string HandleHttpPOST(string apiKey, HttpContext context, string JsonData)
        {
            return APIUtility.AjaxFailReturn("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }

        /// <summary>
        /// Returns an empty string when the appSettings key is absent.
        /// </summary>
        public string GetUseNetPort(string key)
        {
            if (System.Configuration.ConfigurationManager.AppSettings[key] == null) return "";
            else return System.Configuration.ConfigurationManager.AppSettings[key].ToString();
        }
        
        /// <summary>
        /// 验签
        /// </summary>
        /// <returns></returns>
        protected static bool checkSign(Hashtable signMap, string sign)
        {

            //1.字典升序排序  key=value?key=value/.....+apiKey

            ArrayList akeys = new ArrayList();
            // Keys are sorted with ArrayList's default comparer before joining, so insertion order
            // never affects the signature.
            foreach (DictionaryEntry de in signMap)
            {
                akeys.Add(de.Key);
            }
            akeys.Sort();
            // str starts as null; string concatenation treats null as empty, so the first pair
            // needs no special case.
            string str = null;
            for (int i = 0; i < akeys.Count; i++)
            {
                string k = (string)akeys[i];
                string v = (string)signMap[k];
                // For {b=2, a=1} this builds "a=1&b=2". A null value contributes just "k=".
                str += akeys[i]?.ToString() + "=" + v;
                if (i < akeys.Count - 1)
                    str += "&";
            }

            //2.拼接API密钥
            str += "API_SECRET_PLACEHOLDER";

            //3.md5加密
            str = FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5");

            //4.所有字符转为小写
            str = str.ToLower();
            //5.验签
            return FixedTimeEquals(str, sign);
        }

        /// <summary>
        /// Always walks every byte of expected and folds length and byte differences into one
        /// value. It returns true only when both strings match exactly, or when both are null. "ab"
        /// against "abc" fails through the length XOR (2^3=1).
        /// </summary>
        private static bool FixedTimeEquals(string expected, string actual)
        {
            if (expected == null || actual == null)
                return expected == actual;
            byte[] a = Encoding.UTF8.GetBytes(expected);
            byte[] b = Encoding.UTF8.GetBytes(actual);
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length; i++)
            {
                diff |= a[i] ^ (i < b.Length ? b[i] : 0);
            }
            return diff == 0;
        }

        /// <summary>
        /// 转变数字
        /// </summary>
        protected int CheckNum(string str)
        {
            // Any value Convert.ToInt32 rejects, such as non-numeric or overflowing text, yields
            // 0, and a null string also converts to 0.
            int num = 0;
            try
            {
                num = Convert.ToInt32(str);
            }
            catch
            {
                num = 0;
            }
            return num;
        }

        /// <summary>
        /// 验证请求是否合法
        /// </summary>
        /// <param name="dir">Parameter Key和IsNull值</param>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        /// <returns>返回信息</returns>
        protected string checkParam(Dictionary<string, int> dir, HttpContext context, string sign)
        {
            // dir maps each parameter name to 1 when it is required; any other value means
            // optional. An empty return means the request passed. Otherwise the result is
            // "<key>不可为空" for the first missing required key, which skips the signature check, or
            // "Verification Fail!".
            string strResult = "";
            Hashtable signMap = new Hashtable();
            HttpRequest request = context.Request;
            foreach (KeyValuePair<string, int> entry in dir)
            {
                string value = request[entry.Key];
                if (entry.Value == 1)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        strResult = entry.Key + "不可为空";
                        break;
                    }
                }
                // Optional parameters are signed even when empty or absent.
                signMap.Add(entry.Key, value);

            }
            if (string.IsNullOrEmpty(strResult))
                if (!checkSign(signMap, sign))
                {
                    strResult = "Verification Fail!";
                }
            return strResult;
        }

        /// <summary>
        /// Same rules as checkParam, but values come from a dictionary; a missing key yields null.
        /// </summary>
        protected string checkParamPost(Dictionary<string, int> dir, Dictionary<string, string> context, string sign)
        {
            string strResult = "";
            Hashtable signMap = new Hashtable();
            foreach (KeyValuePair<string, int> entry in dir)
            {
                string value;
                context.TryGetValue(entry.Key, out value);
                if (entry.Value == 1)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        strResult = entry.Key + "不可为空";
                        break;
                    }
                }
                signMap.Add(entry.Key, value);

            }
            // JsonData is never part of the signed string, even when dir lists it.
            if (signMap.ContainsKey("JsonData"))
                signMap.Remove("JsonData");
            if (string.IsNullOrEmpty(strResult))
                if (!checkSign(signMap, sign))
                {
                    strResult = "Verification Fail!";
                }
            return strResult;
        }
    }
}
