/*
 * Exchanges the request's "code" through ApiUtils for an identity response, logs both to
 * app_error_log, and returns its openid, session_key and unionid as JSON.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : API.BaseHandler
    {
        public void PostCodeBySession(HttpContext context)
        {
            if (!String.IsNullOrEmpty(context.Request["code"]))
            {
                String unionid = String.Empty;
                String session_key = "";
                dynamic json = ApiUtils.GetMoreOpenIdInMallWxAppByCode(context.Request["code"], ref unionid, "", "");
                // This row is written for every request that has a code, not only on failure: the
                // code goes in stacktrace and the serialized response in errormessage.
                new app_error_logService().Insert(ParamInsert.Instance().Column("stacktrace", context.Request["code"]).Column("errortime", DateTime.Now).Column("errormessage", JsonAllStringConvert.SerializeObject(json)));
                String openid = "", unionid1 = "";
                // A field missing from the response stays an empty string, so the reply always has
                // all three keys.
                if (json["openid"] != null)
                {
                    openid = json["openid"].ToString();
                }
                if (json["session_key"] != null)
                {
                    session_key = json["session_key"].ToString();
                }
                if (json["unionid"] != null)
                {
                    unionid1 = json["unionid"].ToString();
                }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    openid,
                    session_key,
                    unionid= unionid1
                }), "操作成功", context);
            }
            else
            {
                // An empty or missing code gets fail code "0" and HTTP 405, and ApiUtils is never
                // called.
                APIUtility.AjaxFail("0", "code 不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
        }
    }
}
