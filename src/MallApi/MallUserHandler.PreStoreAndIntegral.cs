/*
 * Serves two mall API actions that read request values from the HttpContext and reply through
 * APIUtility's AjaxFail or AjaxSuccess. GetUserPreStore works out a member ID, either passed in or
 * found by openid when an APPID is sent. It checks that the member belongs to the caller's openid,
 * then returns that member's prestore record. GetIntegralRule reads the system settings once and
 * fails if points are switched off or no sign-in rule exists. Otherwise it returns an
 * IntegralRuleInfo whose text is built from three setting values.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    ///  MallUserHandler 的摘要说明
    /// </summary>
    public partial class MallUserHandler : MallBaseHandler
    {

        /// <summary>
        /// 获取用户预存款
        /// </summary>
        /// <param name="context"></param>
        protected void GetUserPreStore(HttpContext context)
        {
            // A missing openid becomes an empty string, so the empty check below rejects it with
            // one failure reply.
            string oid = context.Request["openid"] ?? "";

            string consumerID = context.Request["ConsumerID"] ?? "";//会员id
            if (string.IsNullOrEmpty(oid))
            {
                APIUtility.AjaxFail("0", "客户信息不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The organize lookup and the openid-to-member lookup both run only when an APPID is
            // supplied.
            string appid = context.Request["APPID"] ?? "";
            string organizeID = "";
            if (!string.IsNullOrEmpty(appid))
            {
                var appSettingInfo = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere(sys_OrganizeAppSettings._.MerchantNo, appid));
                if (appSettingInfo != null)
                {
                    organizeID = appSettingInfo.Organize;
                }

                // The openid is known to be non-empty at this point, so the lookup depends only on
                // whether ConsumerID was left out.
                if (!string.IsNullOrEmpty(oid) && string.IsNullOrEmpty(consumerID))//未传会员id时根据openid查找会员
                {
                    var consumerInfo = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().AndWhere(sms_Consumer._.OpenID, oid)
                                   .AndWhere(sms_Consumer._.Deleted, false));
                    if (consumerInfo != null)
                    {
                        consumerID = consumerInfo.ConsumerID;

                    }
                }
            }


            if (!string.IsNullOrEmpty(consumerID))//会员id须属于当前openid
            {
                var ownerInfo = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().AndWhere(sms_Consumer._.ConsumerID, consumerID)
                               .AndWhere(sms_Consumer._.Deleted, false));
                // The openid may match either the member's OpenID or MicroOpenID. A missing or
                // deleted member also fails.
                if (ownerInfo == null || (oid != (string)ownerInfo.OpenID && oid != (string)ownerInfo.MicroOpenID))
                {
                    APIUtility.AjaxFail("0", "会员信息不匹配", HttpStatusCode.NotAcceptable, context);
                    return;
                }
            }
            // When no member ID was found, the query still runs, filtering on an empty ConsumerID.
            var preModel = new sms_ConsumerPrestoreMapService().GetDynamic(ParamQuery.Instance().AndWhere(sms_ConsumerPrestoreMap._.ConsumerID, consumerID), true);
            APIUtility.AjaxSuccess(APIUtility.SerializeObject(typeof(JsonAllStringConvert), preModel), "操作成功", context);
        }

        protected void GetIntegralRule(HttpContext context)
        {
            // All settings are loaded in one query, and each value below is picked from this list
            // by its code.
            var settingList = new sys_configService().GetModelList(ParamQuery.Instance().Select("SettingCode,SettingValue"));
            // ToList()[0] throws if no row has this code, and Convert.ToBoolean needs text such as
            // "True" or "False".
            bool isOpenIntegral = Convert.ToBoolean(settingList.Where(p => p.SettingCode == "IsOpenIntegral").ToList()[0].SettingValue);//是否开启积分
            if (!isOpenIntegral)
            {
                APIUtility.AjaxFail("0", "积分功能暂未开启", HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                var rule = new sys_codeService().GetIntegralRule();//获取商户定义的签到规则
                if (rule == "")
                {
                    APIUtility.AjaxFail("0", "签到规则暂未确定", HttpStatusCode.NotAcceptable, context);
                }
                else
                {
                    // Only Integral is parsed as an integer. ConsumptionMoney and
                    // SatisfactionCondition are inserted as raw text.
                    var integral = Convert.ToInt32(settingList.Where(p => p.SettingCode == "Integral").ToList()[0].SettingValue);//多少积分抵扣1元
                    var consumptioAmount = settingList.Where(p => p.SettingCode == "ConsumptionMoney").ToList()[0].SettingValue;//每消费多少元得一积分
                    var satisfactionCondition = settingList.Where(p => p.SettingCode == "SatisfactionCondition").ToList()[0].SettingValue;//可抵扣的条件

                    // For example, ConsumptionMoney "10", Integral 100 and SatisfactionCondition
                    // "50" give "每消费10元获得1积分，每100积分抵扣现金1元，当单次滤芯费用超过50元时…".
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(
                        new IntegralRuleInfo(rule,
                        "",
                        "每消费" + consumptioAmount + "元获得1积分，每" + integral.ToString() +
                                               "积分抵扣现金1元，当单次滤芯费用超过" + satisfactionCondition + "元时，可以使用积分进行支付金额抵扣。")), 
                        "操作成功", context);
                }
            }

        }

    }
}

/// <summary>
/// Holds the serialized rule reply; GetIntegralRule always passes an empty ImageUrl.
/// </summary>
public class IntegralRuleInfo
{
    public string Source { get; set; }
    public string ImageUrl { get; set; }
    public string content { get; set; }

    public IntegralRuleInfo(string Source, string ImageUrl, string content)
    {
        this.Source = Source;
        this.ImageUrl = ImageUrl;
        this.content = content;
    }
}
