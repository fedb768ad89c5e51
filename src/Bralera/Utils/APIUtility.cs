using System.Net;
using System.Web;
using Bralera.WeChat.MP.app;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Models;

namespace Bralera.Utils
{
    /// <summary>
    /// Writes the JSON answers: {"status": code, "msg": message, "data": data} for the apps and
    /// mini programs ("1" on success), {"code", "message", "order_number", "action"} for partners.
    /// </summary>
    public static class APIUtility
    {
        /// <summary>Parent codes (sys_code.ParentCode) of the standard code lists.</summary>
        public enum ParseStandardCode
        {
            /// <summary>The service states of a device.</summary>
            服务状态 = 1800
        }

        /// <summary>data is JSON text (as SerializeObject gives); text that is no JSON goes as a string.</summary>
        public static void AjaxSuccess(object data, string msg, HttpContext context)
        {
            Write(context, HttpStatusCode.OK, Answer("1", msg, Data(data)));
        }

        /// <summary>As AjaxSuccess, with a second data part (data2).</summary>
        public static void AjaxSuccessTwo(object data, object data2, string msg, HttpContext context)
        {
            var answer = Answer("1", msg, Data(data));
            answer["data2"] = Data(data2);
            Write(context, HttpStatusCode.OK, answer);
        }

        /// <summary>The WeChat Pay client of the site's merchant account.</summary>
        public static WXAPI GetWXInstance()
        {
            return WXFactory.GetInstance();
        }

        /// <summary>data is a plain string value.</summary>
        public static void AjaxSuccessMsg(string data, string msg, HttpContext context)
        {
            Write(context, HttpStatusCode.OK, Answer("1", msg, data));
        }

        /// <summary>data is a plain string value (an openid), unionid the user's WeChat unionid beside it.</summary>
        public static void AjaxSuccessMsg(string data, string unionid, string msg, HttpContext context)
        {
            var answer = Answer("1", msg, data);
            answer["unionid"] = unionid;
            Write(context, HttpStatusCode.OK, answer);
        }

        /// <summary>value as JSON text, written through a converter of the given type.</summary>
        public static string SerializeObject(System.Type converterType, object value)
        {
            return JsonConvert.SerializeObject(value, (JsonConverter)System.Activator.CreateInstance(converterType));
        }

        public static void AjaxFail(string code, string msg, HttpStatusCode status, HttpContext context)
        {
            Write(context, status, Answer(code, msg, null));
        }

        public static void AjaxFail(string code, string msg, HttpContext context)
        {
            AjaxFail(code, msg, HttpStatusCode.NotAcceptable, context);
        }

        /// <summary>Writes the failure and returns the JSON written.</summary>
        public static string AjaxFailReturn(string code, string msg, HttpStatusCode status, HttpContext context)
        {
            return Write(context, status, Answer(code, msg, null));
        }

        /// <summary>Code 0 is success and goes out as HTTP 200 (no HTTP status 0 exists).</summary>
        public static void OLAjaxReturnInfo(string orderNumber, string message, HttpStatusCode status, HttpContext context, string action = "")
        {
            Write(context, status == 0 ? HttpStatusCode.OK : status, OLAnswer(orderNumber, message, (int)status, action));
        }

        public static void OLAjaxReturnInfo(string orderNumber, string message, int code, HttpContext context, string action = "")
        {
            Write(context, HttpStatusCode.OK, OLAnswer(orderNumber, message, code, action));
        }

        /// <summary>The technicians' and consumers' mini program: appId, or the configured one when empty.</summary>
        public static WXAppAPI GetWXAppInstance(string appId)
        {
            return string.IsNullOrEmpty(appId)
                ? new WXAppAPI(ZConfig.GetConfigString("WxMiniAppID"), ZConfig.GetConfigString("WxMiniAppSecret"))
                : new WXAppAPI(appId, "");
        }

        /// <summary>The mall's mini program, as configured.</summary>
        public static WXAppAPI GetWXMallAppInstance()
        {
            return new WXAppAPI(ZConfig.GetConfigString("WxMallAppID"), ZConfig.GetConfigString("WxMallAppSecret"));
        }

        /// <summary>The mall's mini program of a merchant (appId with its secret).</summary>
        public static WXAppAPI GetWXMallAppInstance(string appId, string secret)
        {
            return new WXAppAPI(appId, secret);
        }

        /// <summary>The mini program of an IoT merchant (appId with its secret).</summary>
        public static WXAppAPI GetIOTAppInstance(string appId, string secret)
        {
            return new WXAppAPI(appId, secret);
        }

        private static JObject Answer(string code, string msg, JToken data)
        {
            return new JObject { ["status"] = code, ["msg"] = msg, ["data"] = data };
        }

        private static JObject OLAnswer(string orderNumber, string message, int code, string action)
        {
            return new JObject { ["code"] = code, ["message"] = message, ["order_number"] = orderNumber ?? "", ["action"] = action ?? "" };
        }

        private static JToken Data(object data)
        {
            if (data == null)
                return JValue.CreateNull();
            if (!(data is string text))
                return JToken.FromObject(data);
            // Digits with a leading zero (a code such as 012345) stay text: JSON would read them as an octal number.
            if (text.Length == 0 || System.Text.RegularExpressions.Regex.IsMatch(text, "^0[0-9]+$"))
                return text;
            try
            {
                return JToken.Parse(text);
            }
            catch (JsonReaderException)
            {
                return text;
            }
        }

        private static string Write(HttpContext context, HttpStatusCode status, JObject answer)
        {
            var json = answer.ToString(Formatting.None);
            var response = context.Response;
            response.ContentType = "application/json";
            response.Charset = "utf-8";
            response.StatusCode = (int)status;
            response.TrySkipIisCustomErrors = true;
            response.Write(json);
            return json;
        }

        /// <summary>The WeChat mini program of a merchant (an organize's app).</summary>
        public static WXAppAPI GetAgentAppInstance(string appId, string secret)
        {
            return new WXAppAPI(appId, secret);
        }

        /// <summary>The agents' own mini program (appSettings).</summary>
        public static WXAppAPI GetAgentAppInstance()
        {
            return new WXAppAPI(AppSettingConfigGet.WxAgentAppId, AppSettingConfigGet.WxAgentAppSecret);
        }

        /// <summary>Writes the success answer and returns the JSON written.</summary>
        public static string AjaxSuccessReturn(object data, string msg, HttpContext context)
        {
            return Write(context, HttpStatusCode.OK, Answer("1", msg, Data(data)));
        }
    }
}
