/*
 * Routes user-service API calls by key to handler methods through four entry points: plain POST,
 * plain GET, and secure POST and GET that also receive a SecureWorker. GetShareUrlCode makes a
 * mini-program registration QR code for a mobile number, preferring the merchant app found by
 * APPID and otherwise using the app from GetWXAppInstance, then uploads the image and returns its
 * URL. GetRecommendIndex counts consumers recommended by a mobile, finds work orders whose
 * WorkerID is one of those consumers' mobiles, and derives a reward from the distinct workers.
 * Each handler writes its own response through APIUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using System.Drawing;
using Bralera.WeChat.MP.app;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 会员相关服务接口
    /// </summary>
    public partial class UserHandler : BaseHandler
    {
        /// <summary>
        /// 处理HTTP的POST请求
        /// </summary>
        /// <param name="apiKey">服务名Key</param>
        /// <param name="context">HTTP上下文类型</param>
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {

            // Keys match by exact, case-sensitive string, and several keys such as "login",
            // "AuthLogin" and "GetRecommendIndex" reach the same handler from POST and GET;
            // "login" is served by loginTest.
            switch (apiKey)
            {
                case "login":
                    loginTest(context);
                    break;
                case "GetShareUrlCode":
                    GetShareUrlCode(context);
                    break;
                case "relogin":
                    relogin(context);
                    break;
                case "AuthLogin":
                    AuthLogin(context);
                    break;
                case "sendVerifyCode":
                    sendVerifyCode(context);
                    break;
                case "PostCode":
                    PostCode(context);
                    break;
                case "PostModelCode":
                    PostModelCode(context);
                    break;
                case "PostIntegralChangeInfo":
                    PostIntegralChangeInfo(context);
                    break;
                case "PostCashCouponChangeInfo":
                    PostCashCouponChangeInfo(context);
                    break;
                case "SubmitRepairXiu":
                    SubmitRepairXiu(context);
                    break;
                case "SubImage":
                    SubImage(context);
                    break;
                case "SubVideo":
                    SubVideo(context);
                    break;
                case "GetRecommendIndex":
                    GetRecommendIndex(context);
                    break;
                case "GetConsumerList":
                    GetConsumerList(context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// 处理HTTP的GET请求
        /// </summary>
        /// <param name="apiKey">服务名Key</param>
        /// <param name="context">HTTP上下文类型</param>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            // Unlike the other three switches, this one has no default branch, so an unmatched GET
            // key writes no response here; GetUserPhone and GetClientCashCoupon are reachable only
            // through GET.
            switch (apiKey)
            {
                case "sendVerifyCode":
                    sendVerifyCode(context);
                    break;
                case "login":
                    loginTest(context);
                    break;
                case "GetShareUrlCode":
                    GetShareUrlCode(context);
                    break;
                case "AuthLogin":
                    AuthLogin(context);
                    break;
                case "GetRecommendIndex":
                    GetRecommendIndex(context);
                    break;
                case "GetConsumerList":
                    GetConsumerList(context);
                    break;
                case "GetUserPhone":
                    GetUserPhone(context);
                    break;
                case "PostIntegralChangeInfo":
                    PostIntegralChangeInfo(context);
                    break;
                case "GetClientCashCoupon":
                    GetClientCashCoupon(context);
                    break;
                case "PostCashCouponChangeInfo":
                    PostCashCouponChangeInfo(context);
                    break;
            }
        }

        /// <summary>
        /// 处理HTTP的POST请求
        /// </summary>
        /// <param name="apiKey">服务名Key</param>
        /// <param name="context">HTTP上下文类型</param>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            // The user passed in is forwarded to postCid and UpdateWXFormId; keys not listed get a
            // 501 NotImplemented failure.
            switch (apiKey)
            {
                case "postCid":
                    postCid(context, user);
                    break;
                case "UpdateWXFormId":
                    UpdateWXFormId(context, user);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// 处理HTTP的GET请求
        /// </summary>
        /// <param name="apiKey">服务名Key</param>
        /// <param name="context">HTTP上下文类型</param>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "WorkerQRCode":
                    // WorkerQRCode receives only the context, while WorkerCount also gets the
                    // user.
                    WorkerQRCode(context);
                    break;
                case "WorkerCount":
                    WorkerCount(context,user);
                    break;
                
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        /// <summary>
        /// 获取分享商家小程序自定义二维码（其他用户手机号默认商家）
        /// </summary>
        /// <param name="context"></param>
        public void GetShareUrlCode(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            string APPID = context.Request["APPID"];
            // MerchantSecretKey stays empty unless a settings row supplies one, and that emptiness
            // is what selects the fallback branch below.
            string MerchantSecretKey = "";
            string url = "";


            #region 查询商家APPID对应的App实例WXAppAPI
            // Looks up the organization app settings whose MerchantNo equals the request's APPID
            // value; null means no merchant match.
            dynamic orgapp = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);
            if (orgapp != null)
            {
                MerchantSecretKey = orgapp.MerchantSecretKey;
                WXAppAPI MerchantWXApp = APIUtility.GetAgentAppInstance(APPID, MerchantSecretKey);
                // The mobile is passed as the code's scene argument, so the register page opened
                // by the code receives it.
                Image img = MerchantWXApp.GetWXACodeUnlimited("pagesA/register/index", Mobile);  // 小程序注册页面
                url = UploadHelper.MicroUserMobileImageWorker(Mobile, img);
            }
            // Runs when no settings row matched or the row's MerchantSecretKey was null or empty;
            // in the second case a merchant code was already made and url is replaced by this one.
            if (string.IsNullOrEmpty(MerchantSecretKey))
            {
                WXAppAPI WXApp = APIUtility.GetWXAppInstance("");
                Image img = WXApp.GetWXACodeUnlimited("pagesA/register/index", Mobile);  // 小程序注册页面
                url = UploadHelper.MicroUserMobileImageWorker(Mobile, img);
            }

            #endregion


            // The URL string is serialized to JSON before it is sent as the success payload.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(url), "操作成功", context);
        }

        /// <summary>
        /// 获取推荐统计（推荐人数、奖励金额、工单数）
        /// </summary>
        /// <param name="context"></param>
        public void GetRecommendIndex(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            int RecommendCount = 0;
            decimal RewardAmount = 0;
            decimal OrderCount = 0;

            // Selects recommendation rows whose RecommendMobile is the request's Mobile, with a
            // null-condition on PlatType and PlatType equal to 1.
            List<dynamic> recommendList = new sms_ConsumerRecommendService().GetDynamicList(ParamQuery.Instance()
                .Select("RecommendMobile,LogonMobile,LogonDate")
                .AndWhere("RecommendMobile", Mobile)
                .AndWhere("PlatType", null, Cp.NotFitNULL)
                .AndWhere("PlatType", 1));
            if (recommendList.Any())
            {
                // Counts rows, so a LogonMobile appearing in two rows is counted twice.
                RecommendCount = recommendList.Count();
                string mobiles = string.Empty;
                // Builds a comma-joined list of recommended mobiles, e.g. rows A and B give "A,B,"
                // before the trailing comma is cut to "A,B".
                foreach (dynamic item in recommendList)
                {
                    mobiles += item.LogonMobile + ",";
                }
                if (mobiles.EndsWith(","))
                {
                    mobiles = mobiles.Substring(0, mobiles.Length - 1);
                }
                // The joined list goes through ApiUtils.StringToDeleteSQLNoBrace before it is used
                // as an IN value.
                mobiles = ApiUtils.StringToDeleteSQLNoBrace(mobiles);

                // Matches work orders whose WorkerID is in the recommended-mobile list, so
                // WorkerID is compared against mobile values here.
                List<dynamic> orderList = new sms_WorkOrderService().GetDynamicList(ParamQuery.Instance()
                    .Select("WorkOrderID,WorkerID")
                    .AndWhere("WorkerID", mobiles, Cp.In));
                if (orderList.Any())
                {
                    // OrderCount is a decimal holding the number of matched work orders.
                    OrderCount = orderList.Count();
                    // Groups by WorkerID cast to object and keeps one row per group, giving the
                    // number of distinct workers that have orders.
                    int workerCount = orderList.GroupBy(g => (object)g.WorkerID).Select(t => t.First()).Count();
                    // Reward is 5 per distinct worker: 3 orders spread over 2 workers give 10.00,
                    // and rounding to 2 places leaves such whole multiples unchanged.
                    RewardAmount = Math.Round(workerCount * 5m, 2);
                }
            }

            // Returns RecommendCount, RewardAmount and OrderCount; with no recommendations or no
            // matching orders the missing figures stay 0.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { RecommendCount, RewardAmount, OrderCount }), "操作成功", context);
        }
    }
}
