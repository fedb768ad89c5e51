/*
 * Turns a request's code into openid, session_key and unionid. It looks up the secret key for the
 * APPID merchant number and passes code, merchant number and key to
 * ApiUtils.GetMoreOpenIdInMallWxAppByCode. It logs the result and always answers with success JSON
 * when a code is present.
 */
using System;
using System.Web;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// UserHandler 的摘要说明
    /// </summary>
    public partial class MallUserHandler : MallBaseHandler
    {
        /// <summary>
        /// 根据code取openid
        /// 
        /// </summary>
        /// <param name="context"></param>
        public void PostCodeBySession(HttpContext context)
        {
            if (!string.IsNullOrEmpty(context.Request["code"]))
            {
                string scenes = string.Empty;
                string merchantNo = context.Request["APPID"];
                string miyao = "";
                // APPID is matched against MerchantNo in the organize app settings; a missing
                // APPID or no matching row leaves miyao empty.
                if (!string.IsNullOrEmpty(merchantNo))
                {
                    var mallset = new Models.sys_OrganizeAppSettingsService().GetDynamic(
                        Core.ParamQuery.Instance().
                         AndWhere("MerchantNo", merchantNo)
                    );
                    if (mallset != null)
                    {
                        miyao = mallset.MerchantSecretKey;
                    }
                }
                dynamic myobj = null;
                // With an empty key both merchant number and key are passed as empty strings, so
                // an APPID that has no stored key is dropped too.
                if (!string.IsNullOrEmpty(miyao))
                {
                    myobj =
                        ApiUtils.GetMoreOpenIdInMallWxAppByCode(context.Request["code"],
                            ref scenes, merchantNo, miyao);
                }
                else
                {
                    myobj = ApiUtils.GetMoreOpenIdInMallWxAppByCode(context.Request["code"],
                        ref scenes, "", "");
                }
                // Every request with a code inserts a row into the error log table, with the code
                // in stacktrace and only openid and unionid serialized into errormessage; a null
                // result is serialized as null.
                new Models.app_error_logService().Insert(
                       Core.ParamInsert.Instance().
                       Column("stacktrace", context.Request["code"]).
                       Column("errortime", DateTime.Now).
                       Column("errormessage",
                               JsonAllStringConvert.SerializeObject(myobj == null ? null : new
                               {
                                   openid = (object)myobj["openid"],
                                   unionid = (object)myobj["unionid"]
                               })
                               )
                   );
                string openId = "";
                string sessionKey = "";
                string unionid = "";
                // Each value defaults to an empty string, so a null result or a missing field
                // still gives a success response, just with empty values.
                if (myobj != null)
                {
                    if (myobj["openid"] != null)
                    {
                        openId = myobj["openid"].ToString();
                    }

                    if (myobj["session_key"] != null)
                    {
                        sessionKey = myobj["session_key"].ToString();
                    }
                    if (myobj["unionid"] != null)
                    {
                        unionid = myobj["unionid"].ToString();
                    }
                }
                APIUtility.
                         AjaxSuccess(JsonAllStringConvert.
                         SerializeObject(new
                         {
                             openid = openId,
                             session_key = sessionKey,
                             unionid = unionid
                         }  
                         ), "操作成功", context);
            }
            else
            {
                // A missing or empty code skips all lookups and logging and fails with error code
                // "0" and HTTP 405.
                APIUtility.AjaxFail("0", "code 不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
        }
    }
}
