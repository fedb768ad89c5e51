/*
 * Exchanges the request's "code" for an openid, session key and unionid, and returns them as a
 * JSON success response. APPID is looked up as a merchant number. If that merchant has a secret
 * key, the exchange uses the merchant's own credentials; otherwise a default lookup is used. Each
 * branch writes its raw result to the error-log table before answering.
 */
using System;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
	public partial class AgentHandler : BaseHandler
	{
		public void PostCodeByAgent(HttpContext context)
		{
			if (!string.IsNullOrEmpty(context.Request["code"]))
			{
				string msg = string.Empty;
				string answer = string.Empty;
				string errcode = string.Empty;
				string errmsg = string.Empty;
				string unionId = string.Empty;
				string merchantid = context.Request["APPID"];
				string secretKey = "";
				// With no matching settings row, appSettings is null and secretKey stays empty, so
				// the default exchange is chosen.
				dynamic appSettings = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", merchantid), true);
				
				if (appSettings != null)
				{
					secretKey = appSettings.MerchantSecretKey;
				}
				if (string.IsNullOrEmpty(secretKey))
				{
					dynamic session = ApiUtils.GetMoreOpenIdAgentWxAppByCode(context.Request["code"], ref msg);
					new app_error_logService().Insert(ParamInsert.Instance().Column("stacktrace", context.Request["code"]).Column("errortime", DateTime.Now).Column("errormessage", JsonAllStringConvert.SerializeObject(session)));
					string userOpenId = "";
					string sessionKey = "";
					// Absent fields stay as empty strings, so the response always carries all
					// three keys.
					if (session["openid"] != null)
					{
						userOpenId = session["openid"].ToString();
					}
					if (session["session_key"] != null)
					{
						sessionKey = session["session_key"].ToString();
					}
					if (session["unionid"] != null)
					{
						unionId = session["unionid"].ToString();
					}
					APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                    {
                        openid = userOpenId,
                        session_key = sessionKey,
                        unionid = unionId,
                    }), "操作成功", context);
				}
				else
				{
					// The call fills unionId, answer, errcode and errmsg through its ref
					// arguments.
					string openId = ApiUtils.GetOpenIdInIOTWxAppByCode(context.Request["code"], merchantid, secretKey, ref msg, ref answer, ref errcode, ref errmsg, ref unionId);
					new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", "cont1=" + answer + ",cont2=" + errcode + ",cont3=" + errmsg).Column("targetpage", "openID"));
					// In this branch the session_key field carries the answer value returned by
					// the call.
					APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                    {
                        openid = openId,
                        session_key = answer,
                        unionid = unionId,
                    }), "操作成功", context);
				}
			}
			else
			{
				// A missing or empty code is rejected with HTTP 405 and no lookup is made.
				APIUtility.AjaxFail("0", "code 不能为空!", HttpStatusCode.MethodNotAllowed, context);
			}
		}
	}
}
