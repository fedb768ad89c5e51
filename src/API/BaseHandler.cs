/*
 * An ASP.NET handler base that requires an "api" request value, optionally validates a "token"
 * against stored access tokens, and builds a SecureWorker whose organize code comes from a worker
 * record or a system user. It then dispatches by HTTP method to one of four virtual hooks that
 * derived handlers override; the defaults answer Not Implemented. Any exception thrown after the
 * api check is written to app_error_log and returned as a failure. Static helpers turn codes into
 * display text through lookup services, and instance helpers read request data and parse numbers
 * leniently.
 */
using System; 
using System.Collections.Generic; 
using System.Web; 
using System.Reflection; 
using System.Net; 
using Bralera.Data; 
using Bralera.Core; 
using Bralera.Models;
using Bralera.Utils;
using System.Configuration;
using Newtonsoft.Json;
using System.Dynamic;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Derived handlers override only the Handle* hooks; ProcessRequest keeps authentication and
    /// error logging in one place for all of them.
    /// </summary>
    public class BaseHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string apiKey = context.Request["api"];
            string lastSQL = string.Empty;

            // The api check sits outside the try, so a missing key is answered with 404 but never
            // logged.
            if (string.IsNullOrEmpty(apiKey))
            {
                APIUtility.AjaxFail("0", "No api Key Found!", HttpStatusCode.NotFound, context);
                return;
            }
            try
            {
                string token = context.Request["token"];

                // A missing or empty token sends the request to the unauthenticated hooks rather
                // than failing it.
                if (!string.IsNullOrEmpty(token))
                {
                    LogHelper.Init();
                    AccessTokenService serivce = new AccessTokenService();
                    AccessToken item = serivce.GetToken(token);

                    // A token record with empty token text counts as not found and fails with code
                    // -1; an expired one fails with code -2.
                    if (string.IsNullOrEmpty(item.token))
                    {
                        APIUtility.AjaxFail("-1", "登陆超时，请重新登陆", HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                    // The comparison is against local time, so a token whose end time equals the
                    // current moment is already expired.
                    if (item.endTime.Value <= DateTime.Now)
                    {
                        APIUtility.AjaxFail("-2", "登陆超时，请重新登陆", HttpStatusCode.NotAcceptable, context);
                        return;
                    }

                    SecureWorker user = new SecureWorker();
                    user.WorkerCode = item.WorkerCode;
                    user.WorkerNo = item.WorkerNo;
                    user.WorkerName = item.WorkerName;

                    // A matching worker supplies its OrganizeName as the organize code. Otherwise
                    // a system user whose UserMobile equals the worker code supplies OrganizeCode,
                    // and if neither exists the account is refused.
                    var worker = new sms_workerService().GetWorkerModel(item.WorkerCode);
                    if (worker == null)
                    {
                        var sysUser = new sys_userService().GetModel(ParamQuery.Instance()
                            .AndWhere("UserMobile", item.WorkerCode));
                        if (sysUser == null)
                        {
                            APIUtility.AjaxFail("-2", "该账号已经被锁定，请联系系统管理员", HttpStatusCode.NotAcceptable, context);
                            return;
                        }
                        user.OrganizeCode = sysUser.OrganizeCode;
                    }
                    else
                    {
                        user.OrganizeCode = worker.OrganizeName;
                    }
                   
                    // The method name is lowercased before comparing, so "GET" and "get" both
                    // match; every other method is refused with 406.
                    if (context.Request.HttpMethod.ToLower() == "get")
                    {
                        HandleSecureHttpGET(apiKey, user, context);
                    }
                    else if (context.Request.HttpMethod.ToLower() == "post")
                    {
                        HandleSecureHttpPOST(apiKey, user, context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "Http Method Not Supported!", HttpStatusCode.NotAcceptable, context);
                    }
                }
                else
                {
                    if (context.Request.HttpMethod.ToLower() == "get")
                    {
                        HandleHttpGET(apiKey, context);
                    }
                    else if (context.Request.HttpMethod.ToLower() == "post")
                    {
                        HandleHttpPOST(apiKey, context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "Http Method Not Supported!", HttpStatusCode.NotAcceptable, context);
                    }
                }

            }
            catch (Exception ex)
            {
                // The log's target page uses ProcessRequest's declaring type, which is always
                // BaseHandler even in subclasses, e.g. "BaseHandler.POST.orderList".
                IDbContext dal = Db.Context();
                dal.Insert("app_error_log")
                .Column("errortime", DateTime.Now, DataTypes.Object)
                .Column("targetpage", MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + context.Request.HttpMethod + "." + apiKey, DataTypes.Object)
               .Column("errormessage", ex.Message, DataTypes.Object)
               .Column("stacktrace", ex.StackTrace + "," + lastSQL, DataTypes.Object)
               .Column("errorlevel", "Exception", DataTypes.Object)
                .Execute();
                // The context is disposed before the failure reply, so the reply is sent after the
                // log insert has finished.
                dal.Dispose();
                APIUtility.AjaxFail("0", "系统错误:" + ex.Message, HttpStatusCode.ExpectationFailed, context);
            }
        }

        /// <summary>
        /// Writes a log row through app_error_logService, which lets handlers record entries
        /// without throwing.
        /// </summary>
        public static void logDB(string targetpage, string errorMsg, string stackTrace, string level)
        {
            var logService = new app_error_logService();
            logService.Insert(ParamInsert.Instance()
              .Column("errortime", DateTime.Now)
              .Column("targetpage", targetpage)
              .Column("errormessage", errorMsg)
              .Column("stacktrace", stackTrace)
              .Column("errorlevel", level));
        }

        /// <summary>
        /// Same as the four-argument form, with the level fixed to "Info".
        /// </summary>
        public static void logDB(string targetpage, string errorMsg, string stackTrace)
        {
            logDB(targetpage, errorMsg, stackTrace, "Info");
        }

        /// <summary>
        /// Only query-string keys are enumerated, and Request[key] checks the query string first,
        /// so ?a=1&amp;b=x yields {"a":"1","b":"x"} with every value kept as a string.
        /// </summary>
        protected string getReqJson(HttpContext context)
        {
            var reqParams = context.Request.QueryString;
            IDictionary<string, object> jsonValue = new ExpandoObject();
            foreach (var key in reqParams)
            {
                var origVal = context.Request[key.ToString()];
                jsonValue[key.ToString()] = origVal;
            }
            return JsonConvert.SerializeObject(jsonValue);

        }
        /// <summary>
        /// Reads the whole body as UTF-8, strips leading and trailing double quotes and removes
        /// every backslash. A body sent as "{\"a\":1}" therefore becomes {"a":1}, and backslashes
        /// inside values are removed too.
        /// </summary>
        public string getJson(HttpContext context)
        {
            byte[] bytes = new byte[context.Request.InputStream.Length];
            context.Request.InputStream.Read(bytes, 0, (int)context.Request.InputStream.Length);
            string sMessage = System.Text.Encoding.UTF8.GetString(bytes);
            string reString = sMessage.TrimStart('"').TrimEnd('"')
                        .Replace(@"\", "");
            return reString;

        }

        /// <summary>
        /// The four hooks below reply 501 unless a subclass overrides the one matching the
        /// request's method and auth path.
        /// </summary>
        protected virtual void HandleHttpGET(string apiKey, HttpContext context)
        {
            APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }

        protected virtual void HandleHttpPOST(string apiKey, HttpContext context)
        {
            APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }

        protected virtual void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }

        protected virtual void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the appSettings value for the key, or an empty string when the key is absent.
        /// </summary>
        public string GetUseNetPort(string key)
        {
            if (ConfigurationManager.AppSettings[key] == null)
                return "";
            return ConfigurationManager.AppSettings[key].ToString();

        }

        /// <summary>
        /// Returns the Text of the sys_code row whose Code matches, or an empty string when no row
        /// is found.
        /// </summary>
        public string GetSysCodeText(string code)
        {
            string retStr = "";
            var sysCode = new sys_codeService().GetModel(ParamQuery.Instance()
                .AndWhere("Code", code));
            retStr = sysCode == null ? retStr : sysCode.Text;
            return retStr;
        }
        /// <summary>
        /// Looks up an address row by id and returns its name, or null when no row matches.
        /// </summary>
        public static string AddressCode2String(string code)
        {
            sys_addressCodeService service = new sys_addressCodeService();
            var result = service.GetDynamic(ParamQuery.Instance().AndWhere("id", code));
            return result?.name;

        }
        /// <summary>
        /// A null or empty code, or no matching row, gives an empty string; a row whose Text is
        /// null gives null.
        /// </summary>
        public static string CodeString(string code)
        {
            string strResult = string.Empty;
            sys_codeService service = new sys_codeService();
            if (!string.IsNullOrEmpty(code))
            {
                var result = service.GetDynamic(ParamQuery.Instance().AndWhere("Code", code));
                if (result != null) { strResult = result.Text == null ? null : result.Text; }
                return strResult;
            }
            else
            {
                return strResult;
            }

        }
        /// <summary>
        /// Looks up an address row by id and returns its name.
        /// </summary>
        public static string CodeToAddress(string id)
        {
            sys_addressCodeService service = new sys_addressCodeService();
            var result = service.GetDynamic(ParamQuery.Instance().AndWhere("id", id));
            return result.name == null ? null : result.name;
        }
        /// <summary>
        /// Matches on the MaterialType column and returns MaterialTypeName.
        /// </summary>
        public static string MaterialType2String(string code)
        {
            sms_materialTypeService service = new sms_materialTypeService();
            var result = service.GetDynamic(ParamQuery.Instance().AndWhere("MaterialType", code));
            return result.MaterialTypeName == null ? null : result.MaterialTypeName;

        }
        /// <summary>
        /// Returns the organization's name for an organize code; no row gives an empty string,
        /// while a row with a null name gives null.
        /// </summary>
        public static string OrganizeCode(string code)
        {
            sys_organizeService service = new sys_organizeService();
            var result = service.GetDynamic(ParamQuery.Instance().AndWhere("OrganizeCode", code));
            if (result != null) {
                return result.OrganizeName == null ? null : result.OrganizeName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Any conversion failure yields 0: "12.5" gives 12.5 and "abc" gives 0. Parsing uses the
        /// current culture's number format.
        /// </summary>
        protected decimal CheckDecimal(string str)
        {
            decimal d;
            try
            {
                d = Convert.ToDecimal(str);
            }
            catch
            {
                d = 0;
            }
            return d;
        }

        /// <summary>
        /// "12" gives 12, while "12.5" (format error) and "3000000000" (overflow) both fall to 0.
        /// </summary>
        protected int CheckNum(string str)
        {
            int d = 0;
            try
            {
                d = Convert.ToInt32(str);
            }
            catch
            {
                d = 0;
            }
            return d;
        }
    }
}
