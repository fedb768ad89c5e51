/*
 * Base HTTP handler that requires an api key and a sign on every request, sends GET and POST alike
 * to an overridable dispatcher, and on any exception logs a row to app_error_log and answers with
 * a failure. Derived handlers call checkParam with parameter names flagged as required or
 * optional. checkParam collects those values, stops at the first missing required one, and
 * otherwise checks the sign with checkSign. checkSign sorts the keys, joins key=value pairs,
 * appends a fixed suffix and compares the lowercase MD5 hex with the sign. Small helpers parse
 * integers, read the raw body and read app settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public class MallBaseHandler: IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables, so api and sign may come from any of them.
            string apiKey = context.Request["api"];
            if (string.IsNullOrEmpty(apiKey))
            {
                APIUtility.AjaxFail("0", "No api Key Found!", HttpStatusCode.NotFound, context);
            }
            else
            {
                string sign = context.Request["sign"];
                if (string.IsNullOrEmpty(sign))
                {
                    APIUtility.AjaxFail("0", " No sign For Connection ", HttpStatusCode.Forbidden, context);
                }
                else
                {
                    try
                    {
                        // The method name is lowercased before comparing. Both GET and POST reach
                        // HandleHttpGET, so a subclass overrides that one method for both verbs.
                        if (context.Request.HttpMethod.ToLower() == "get" || context.Request.HttpMethod.ToLower() == "post")
                        {
                            HandleHttpGET(apiKey, context, sign);
                        }
                        else
                        {
                            APIUtility.AjaxFail("0", "Http Method Not Supported!", HttpStatusCode.NotAcceptable, context);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If writing this log row throws, that exception escapes and no failure
                        // response is sent.
                        using (var db = Core.Db.Context())
                        {
                            // DeclaringType here is always MallBaseHandler, even in a subclass, so
                            // targetpage reads like MallBaseHandler.GET.GetProductsList.
                            db.Insert("app_error_log")
                                .Column("errortime", DateTime.Now, Data.DataTypes.DateTime)
                                .Column("targetpage", MethodBase.GetCurrentMethod().DeclaringType.Name + "." + context.Request.HttpMethod + "." + apiKey, Data.DataTypes.String)
                                .Column("errormessage", ex.Message, Data.DataTypes.String)
                                .Column("stacktrace", ex.StackTrace, Data.DataTypes.String)
                                .Column("errorlevel", "Exception", Data.DataTypes.String)
                                .Execute();
                        }

                        // The raw exception message is returned to the caller with status 417.
                        APIUtility.AjaxFail("0", "系统错误:" + ex.Message, HttpStatusCode.ExpectationFailed, context);
                    }
                }
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole body with one Read into a buffer sized by the stream length. It then
        /// trims surrounding quotes and removes every backslash, e.g. "{\"a\":1}" becomes {"a":1}.
        /// Escaped backslashes inside the JSON are stripped too.
        /// </summary>
        public string getJson(HttpContext context)
        {
            byte[] bytedata = new byte[context.Request.InputStream.Length];
            context.Request.InputStream.Read(bytedata, 0, (int)context.Request.InputStream.Length);
           
            String json = Encoding.UTF8.GetString(bytedata);
            return json.TrimStart('"').TrimEnd('"').Replace("\\", "");
        }

        /// <summary>
        /// The default dispatcher answers 501 until a subclass overrides it.
        /// </summary>
        protected virtual void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }
        protected virtual void HandleHttpPOST(string apiKey, HttpContext context, string sign)
        {
            APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }
        /// <summary>
        /// Returns an empty string when the setting is absent.
        /// </summary>
        public string GetUseNetPort(string key)
        {
            if (System.Configuration.ConfigurationManager.AppSettings[key] == null) return "";
            return System.Configuration.ConfigurationManager.AppSettings[key].ToString();
        }
        #region 验证签名法

        /// <summary>
        /// Keys are sorted with ArrayList's default comparer, and pairs are joined without a
        /// separator. For example, pageNum=1 and pageSize=20 give "pageNum=1pageSize=20" plus the
        /// suffix. A null value adds nothing after "=". An empty map hashes the suffix alone.
        /// </summary>
        protected static bool checkSign(Hashtable signMap, string sign)
        {
            ArrayList signList = new ArrayList();
            foreach (DictionaryEntry entry in signMap)
            {
                signList.Add(entry.Key);
            }
            signList.Sort();
            string signStr = null;
            for (int i = 0; i < signList.Count; i++)
            {
                signStr += signList[i]?.ToString() + "=" + (String)signMap[signList[i]];
            }
            signStr = signStr + "SIGN_SECRET_PLACEHOLDER";
            // The hash comes back as uppercase hex, so it is lowercased, and the following
            // comparison is case-sensitive.
            signStr = FormsAuthentication.HashPasswordForStoringInConfigFile(signStr, "MD5").ToLower();
            if (signStr == sign) return true;
            return false;
        }
        #endregion

        /// <summary>
        /// A null string converts to 0. A non-numeric or overflowing value throws and is mapped to
        /// 0, so callers cannot tell "0" from bad input.
        /// </summary>
        protected int CheckNum(string str)
        {
            int result = 0;
            try
            {
                result = Convert.ToInt32(str);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// A value of 1 marks a parameter as required. Optional ones that are missing enter the
        /// signature as null. Only the listed names are signed, and extra request values are
        /// ignored. Returns "" on success, otherwise "&lt;name&gt;不可为空" or "Verification Fail!".
        /// </summary>
        protected string checkParam(Dictionary<string, int> dir, HttpContext context, string sign)
        {
            string error = "";
            Hashtable signMap = new Hashtable();
            HttpRequest req = context.Request;
            foreach (KeyValuePair<string, int> param in dir)
            {
                string str = req[param.Key];
                if (param.Value == 1)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        error = param.Key + "不可为空";
                        break;
                    }
                }
                signMap.Add(param.Key, str);
            }
            // The signature is checked only when every required parameter is present.
            if (string.IsNullOrEmpty(error))
                if (!MallBaseHandler.checkSign(signMap, sign))
                {
                    error = "Verification Fail!";
                }
            return error;
        }
    }
}
