using System.Net;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bralera.Utils
{
    /// <summary>
    /// Writes the JSON answers: {"status": code, "msg": message, "data": data} for the apps and
    /// mini programs ("1" on success), {"code", "message", "order_number", "action"} for partners.
    /// </summary>
    public static class APIUtility
    {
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

        public static void OLAjaxReturnInfo(string orderNumber, string message, HttpStatusCode status, HttpContext context, string action = "")
        {
            Write(context, status, OLAnswer(orderNumber, message, (int)status, action));
        }

        public static void OLAjaxReturnInfo(string orderNumber, string message, int code, HttpContext context, string action = "")
        {
            Write(context, HttpStatusCode.OK, OLAnswer(orderNumber, message, code, action));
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
            if (text.Length == 0)
                return "";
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
    }
}
