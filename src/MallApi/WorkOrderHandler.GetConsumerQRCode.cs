/*
 * Returns a consumer's WeChat mini-program QR code image URL as JSON, reusing the stored
 * StoreQrCode when it is set. Otherwise it requests an unlimited code for the equipment page, with
 * the consumer ID as the scene. It then uploads the image, saves the URL back on the consumer row
 * and returns it.
 */
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.Net;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// WorkOrderHandler 的摘要说明
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        public void GetConsumerQRCode(HttpContext context)
        {
            string consumerId = context.Request["ConsumerID"];
            string merchantNo = "YOUR_WECHAT_APP_ID";
            string appSecret = "";
            dynamic customerByid = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().AndWhere("ConsumerID", consumerId));
            // An unknown ConsumerID ends the request with a failure response, and no code is
            // generated.
            if (customerByid == null)
            {
                APIUtility.AjaxFail("0", "门店不存在", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (customerByid != null && !string.IsNullOrWhiteSpace(customerByid.StoreQrCode))
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(customerByid.StoreQrCode), "操作成功", context);
            }
            else
            {
                string url = string.Empty;
                // The merchant's settings row supplies the secret, and the agent app instance
                // built from it requests the code.
                dynamic orgSingle = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", merchantNo));
                if (orgSingle != null)
                {
                    appSecret = orgSingle.MerchantSecretKey;
                    var instance = APIUtility.GetAgentAppInstance(merchantNo, appSecret);
                    var imgbyte = instance.GetWXACodeUnlimited("pages/home/equipment", consumerId);
                    url = UploadHelper.MicroUserMobileImage(consumerId, imgbyte);
                }
                // Runs when no settings row matched or its secret was blank, so a settings row
                // with an empty secret makes both branches run and this one's url wins.
                if (string.IsNullOrEmpty(appSecret))
                {
                    var instance = APIUtility.GetWXAppInstance("");
                    var imgbyte = instance.GetWXACodeUnlimited("pages/home/equipment", consumerId);
                    url = UploadHelper.MicroUserMobileImage(consumerId, imgbyte);
                }
                // Only a non-blank URL is cached, so the next call retries; the response still
                // sends url even when empty.
                if (!string.IsNullOrWhiteSpace(url))
                    new sms_ConsumerService().Update(ParamUpdate.Instance().Column("StoreQrCode", url).AndWhere("ConsumerID", consumerId));
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(url), "操作成功", context);
            }
        }
    }
}
