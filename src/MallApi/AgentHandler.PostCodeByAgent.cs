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
				string cont = string.Empty;
				string cont2 = string.Empty;
				string cont3 = string.Empty;
				string openid = string.Empty;
				string merchantid = context.Request["APPID"];
				string text = "";
				dynamic permanent = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", merchantid, null, new object[0]), true);
				
				if (permanent != null)
				{
					text = permanent.MerchantSecretKey;
				}
				if (string.IsNullOrEmpty(text))
				{
					dynamic val5 = ApiUtils.GetMoreOpenIdAgentWxAppByCode(context.Request["code"], ref msg);
					new app_error_logService().Insert(ParamInsert.Instance().Column("stacktrace", context.Request["code"]).Column("errortime", DateTime.Now).Column("errormessage", JsonAllStringConvert.SerializeObject(val5)));
					string userOpenId = "";
					string sessionKey = "";
					if (val5["openid"] != null)
					{
						userOpenId = val5["openid"].ToString();
					}
					if (val5["session_key"] != null)
					{
						sessionKey = val5["session_key"].ToString();
					}
					if (val5["unionid"] != null)
					{
						openid = val5["unionid"].ToString();
					}
					APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                    {
                        openid = userOpenId,
                        session_key = sessionKey,
                        unionid = openid,
                    }), "操作成功", context);
				}
				else
				{
					string val6 = ApiUtils.GetOpenIdInIOTWxAppByCode(context.Request["code"], merchantid, text, ref msg, ref cont, ref cont2, ref cont3, ref openid);
					new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", "cont1=" + cont + ",cont2=" + cont2 + ",cont3=" + cont3).Column("targetpage", "openID"));
					APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                    {
                        openid = val6,
                        session_key = cont,
                        unionid = openid,
                    }), "操作成功", context);
				}
			}
			else
			{
				APIUtility.AjaxFail("0", "code 不能为空!", HttpStatusCode.MethodNotAllowed, context);
			}
		}
	}
}
