/*
 * Routes mall user requests to a handler method chosen by the apiKey string, with separate GET and
 * POST tables. The two login-code methods here turn a WeChat code into an OpenId and a UnionID:
 * PostCode uses the mall app's own settings, and PostCodeIOT uses a secret found by the caller's
 * APPID. Both log the messages that come back from the exchange and then write a success response.
 * No state is kept between calls; each method reads the request from the HttpContext and answers
 * through APIUtility.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Net;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 商城用户的操作.
    /// </summary>
    public partial class MallUserHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// 处理HttpGET请求方法
        /// </summary>
        /// <param name="apiKey"></param>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        /// <returns></returns>
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            // The match is case-sensitive: "Login" matches no case. A key that is not listed does
            // nothing here and writes no response.
            switch (apiKey)
            {
                //发送短信验证码
                case "SendVerifyCode":
                    SendVerifyCode(context);
                    break;
                case "PostCode":
                    PostCode(context);
                    break;
                case "PostCodeIOT":
                    PostCodeIOT(context);
                    break;
                case "PostCodeBySession":
                    PostCodeBySession(context);
                    break;
                case "GetUserPhone":
                    GetUserPhone(context);
                    break;
                case "login":   //登录
                    login(context);
                    break;
                case "RegisterVisit":   //注册访问
                    RegisterVisit(context);
                    break;
                case "GetUserCashCouponList":  //优惠券
                    GetUserCashCouponList(context);
                    break;
                case "GetUserPreStore":
                    GetUserPreStore(context);
                    break;
                case "GetIntegralRule":
                    GetIntegralRule(context);
                    break;
                case "UserSignIn":  //用户签到
                    UserSignIn(context);
                    break;
                case "GetIntegralList":  //获取用户积分列表
                    GetIntegralList(context);
                    break;
                case "GetUserIntegral":
                    GetUserIntegral(context);
                    break;
                case "MyTeamList": //我的团队列表
                    MyTeamList(context);
                    break;
                case "SendShopWxPayMessage":
                    SendShopWxPayMessage(context);
                    break;
                case "ConsumerOperateWXReport": //会员多触点触达平台
                    ConsumerOperateWXReport(context);
                    break;
                case "GetUserCancel":
                    GetUserCancel(context);   //查询用户是是否已注销
                    break;

            }
        }

        protected override void HandleHttpPOST(string apiKey, HttpContext context, string sign)
        {
            // POST accepts fewer keys than GET. NetLogin can only be reached by POST, while
            // SendVerifyCode and PostCodeIOT can only be reached by GET.
            switch (apiKey)
            {
                case "login":   //登录
                    login(context);
                    break;
                case "PostCode":
                    PostCode(context);
                    break;
                case "GetUserPhone":
                    GetUserPhone(context);
                    break;
                case "NetLogin":
                    NetLogin(context);
                    break;
            }
        }
        /// <summary>
        /// Finds the settings row whose MerchantNo equals the APPID request value. If there is no
        /// such row, organizeCode stays empty.
        /// </summary>
        public void GetCompanyPicAndDescription(HttpContext context)
        {
            var APPID = context.Request["APPID"];
            string organizeCode = "";
            dynamic sp = new sys_OrganizeAppSettingsService().GetDynamic(
            Bralera.Core.ParamQuery.Instance().AndWhere("MerchantNo", APPID),
            true);
            if (sp != null)
            {
                    // sp is dynamic, so a misspelled member name fails at run time, not at compile
                    // time.
                    organizeCode = sp.OrganizeCode;

            }
        }
        /// <summary>
        /// Swaps a WeChat login code for an OpenId and a UnionID through the mall app's settings.
        /// </summary>
        public void PostCode(HttpContext context)
        {
            // A missing or empty code returns the error code "0" with HTTP 405, and no lookup is
            // made.
            if (!string.IsNullOrEmpty(context.Request["code"]))
            {
                string OpenId = string.Empty;
                string errmsg1 = string.Empty;
                string errmsg2 = string.Empty;
                string errmsg3 = string.Empty;
                string errmsg5 = string.Empty;

                string UnionID = string.Empty;//UnionID用来表示唯一的一个实体，微信多个账号应用可以判断一个用户是否唯一。平台打通
                //得到openid
                OpenId = Bralera.Utils.ApiUtils.GetOpenIdInMallWxAppByCode(context.Request["code"], ref errmsg1, ref errmsg2, ref errmsg3, ref errmsg5, ref UnionID);
                // For example, errmsg2 "a", errmsg3 "" and errmsg5 "c" give
                // "cont1=a,cont2=,cont3=c". errmsg1 is not part of the text.
                string errmsg4 = "cont1=" + errmsg2 + ",cont2=" + errmsg3 + ",cont3=" + errmsg5;
                // A row is written for every request that has a code, whatever the result. The
                // target page "openID" marks these rows.
                new app_error_logService().Insert(ParamInsert.Instance().
                        Column("errortime", DateTime.Now).
                        Column("errormessage", errmsg4).
                        Column("targetpage", "openID"));
                // Success is reported with whatever OpenId the exchange returned, including an
                // empty one.
                APIUtility.AjaxSuccessMsg(OpenId, UnionID, "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "code 不能为空!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        /// <summary>
        /// IOT用
        /// </summary>
        /// <param name="context"></param>
        public void PostCodeIOT(HttpContext context)
        {
            if (!string.IsNullOrEmpty(context.Request["code"]))
            {
                string OpenId = string.Empty;
                string errmsg1 = string.Empty;
                string errmsg2 = string.Empty;
                string errmsg3 = string.Empty;
                string errmsg5 = string.Empty;

                string UnionID = string.Empty;//UnionID用来表示唯一的一个实体，微信多个账号应用可以判断一个用户是否唯一。平台打通

                // The APPID also becomes the app id for the WeChat exchange, so it must match a
                // MerchantNo row.
                var APPID = context.Request["APPID"];
                string IotAppSecret = "";
                dynamic sp = new sys_OrganizeAppSettingsService().GetDynamic(
                Bralera.Core.ParamQuery.Instance().AndWhere("MerchantNo", APPID),
                true);
                if (sp != null)
                {
                    IotAppSecret = sp.MerchantSecretKey;
                }
                // Both a missing settings row and an empty secret stop here, before any exchange
                // and before any log row is written.
                if (string.IsNullOrEmpty(IotAppSecret))
                {
                    Bralera.Utils.APIUtility.AjaxFail("0", "appsecret未设置", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // Unlike PostCode, this call passes the request's APPID and the secret found for
                // it, so each merchant's own app is used.
                OpenId = Bralera.Utils.ApiUtils.GetOpenIdInIOTWxAppByCode(context.Request["code"], APPID, IotAppSecret, ref errmsg1, ref errmsg2, ref errmsg3, ref errmsg5, ref UnionID);
                // The log text is built the same way as in PostCode, so the rows from both paths
                // can be read together.
                string errmsg4 = "cont1=" + errmsg2 + ",cont2=" + errmsg3 + ",cont3=" + errmsg5;
                new app_error_logService().Insert(ParamInsert.Instance().
                        Column("errortime", DateTime.Now).
                        Column("errormessage", errmsg4).
                        Column("targetpage", "openID"));
                APIUtility.AjaxSuccessMsg(OpenId, UnionID, "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "code 不能为空!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
    }
}
