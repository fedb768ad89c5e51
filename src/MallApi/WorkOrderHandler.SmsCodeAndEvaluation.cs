/*
 * Issues and checks SMS verification codes and returns the review fields of one work order.
 * SendVerifyCode lets whitelisted numbers through at once; for any other number it checks the
 * mobile and parameters, applies daily limits per client IP and per time token, and checks the MD5
 * signature carried in "random". Only then does it send a code through the provider chosen in the
 * site settings and log the result in sms_SendMsg. CheckCode confirms a code later by finding a
 * sms_SendMsg row with the same mobile, code and time token, so it depends on the rows that
 * SendVerifyCode writes. CheckEvaluation reads one work order's review fields.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using Bralera.Web.WebAPI.API;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Messages;
using System.Net;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// WorkOrderHandler 的摘要说明
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        protected void SendVerifyCode(HttpContext context)
        {
            string mobile = context.Request["mobile"];
            sms_SendMsgService sms = new sms_SendMsgService();
            mobile = mobile.Trim();
            string KeyValue = string.Empty;
            string TimeToken = string.Empty;
            string Random = string.Empty;
            // These three values are optional at this point and stay empty when absent; the checks
            // below decide whether empty is allowed.
            if (!string.IsNullOrEmpty(context.Request["random"]))
            {
                Random = context.Request["random"].Trim();//验证时间戳secret验证参数
            }
            if (!string.IsNullOrEmpty(context.Request["keyvalue"]))
            {
                KeyValue = context.Request["keyvalue"].Trim();//设备Key
            }
            if (!string.IsNullOrEmpty(context.Request["createtime"]))
            {
                TimeToken = context.Request["createtime"].Trim();//时间戳时间
            }
            try
            {
                SiteSettings setting = SettingsManager.GetMasterSettings(false);
                string strWhiteSheet = "";
                // A missing whitelist setting becomes an empty string before it is passed to
                // InWhiteSheet.
                if (setting.MessageWhiteSheet != null && !string.IsNullOrEmpty(setting.MessageWhiteSheet))
                {
                    strWhiteSheet = setting.MessageWhiteSheet;
                }
                // A whitelisted number skips the length check, the rate limits and the signature.
                // It sends no SMS, stores the fixed code under Method "workerlogin" and returns
                // that code in the body with isview "1".
                if (ApiUtils.InWhiteSheet(strWhiteSheet, mobile))
                {
                    int Insertsms = new sms_SendMsgService().Insert(ParamInsert.Instance().Column("GUID", ApiUtils.GetGUID()).Column("Moblie", mobile)
                    .Column("SendTime", DateTime.Now).Column("Code", "666666").Column("Method", "workerlogin").Column("TimeToken", TimeToken).Column("IP", ApiUtils.GetClientIp()));
                    APIUtility.AjaxSuccess("{\"verifycode\":\"666666\",\"isview\":\"1\"}", "操作成功", context);
                }
                else
                {
                    // Only the length is checked here, so any 11 characters pass, digits or not.
                    if (string.IsNullOrEmpty(mobile) || mobile.Length != 11)
                    {
                        APIUtility.AjaxFail("0", "手机号码格式错误", HttpStatusCode.NotAcceptable, context);
                        // Each refusal writes its response first and then logs a failed record
                        // that holds the reason text.
                        sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), "手机号码格式错误", false);
                        return;
                    }
                    if (string.IsNullOrEmpty(KeyValue) || string.IsNullOrEmpty(TimeToken))
                    {
                        APIUtility.AjaxFail("0", "获取参数错误", HttpStatusCode.NotAcceptable, context);
                        sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), "获取参数错误", false);
                        return;
                    }

                    // Per-IP limit: only today's successful rows from this client IP are counted.
                    // With 3 earlier sends the count is 3 and the request goes on, so it becomes
                    // the fourth; at 4 it is refused. That allows four successful sends per IP per
                    // day.
                    ParamQuery query = ParamQuery.Instance()
                        .Select("code")
                        .From("sms_SendMsg")
                        .AndWhere("IP", ApiUtils.GetClientIp())
                        .AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL)
                        .AndWhere("IsSucceed", true);

                    List<object> lstmessages = sms.GetDynamicList(query);
                    if (lstmessages.Count > 3)
                    {
                        APIUtility.AjaxFail("0", "发送太频繁", HttpStatusCode.NotAcceptable, context);
                        sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), "当前IP地址发送太多次", false);
                        return;
                    }

                    // Per-token limit: unlike the IP query, this one does not filter on IsSucceed,
                    // so it counts today's rows of every outcome that carry this time token.
                    ParamQuery query2 = ParamQuery.Instance()
                        .Select("code")
                        .From("sms_SendMsg")
                        .AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL)
                        .AndWhere("TimeToken", TimeToken);

                    List<object> lstmessages2 = sms.GetDynamicList(query2);
                    if (lstmessages2.Count > 3)
                    {
                        APIUtility.AjaxFail("0", "发送太频繁", HttpStatusCode.NotAcceptable, context);
                        sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), "时间撮发送太多次", false);
                        return;
                    }
                    // The expected signature is the MD5 of the fixed path text, the trimmed mobile
                    // and the salt. HashPasswordForStoringInConfigFile returns uppercase hex, and
                    // the case-insensitive compare also accepts a lowercase hash from the client.
                    string sign = FormsAuthentication.HashPasswordForStoringInConfigFile("WorkOrderHandler.ashx?api=SendVerifyCode&mobile=" + mobile + "SIGN_SALT_PLACEHOLDER", "MD5");
                    if (!Random.Equals(sign, StringComparison.OrdinalIgnoreCase))
                    {
                        APIUtility.AjaxFail("0", "发送错误，已写入日志", HttpStatusCode.NotAcceptable, context);
                        // The logged token field joins the time token and the received random
                        // value with a comma, which keeps both for later inspection.
                        sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken + "," + Random, ApiUtils.GetClientIp(), "时间戳有问题", false);
                        return;
                    }
                    Dictionary<string, string> messages = new Dictionary<string, string>();
                    string strRandom = ApiUtils.Str_char(6, false);
                    // Setting "0" or any unknown value uses AliYunSMS, and "1" uses
                    // SendYunMessage. Setting "2" sends nothing: it marks the result OK and
                    // replaces the generated code with a fixed one.
                    switch (setting.AliYunMsgSend)
                    {
                        case ("0"):
                            messages = AliYunSMS.SendLoginVerifyCode(mobile, strRandom);
                            break;
                        case ("1"):
                            messages = SendYunMessage.getSMSCallBack(mobile, strRandom);
                            break;
                        case ("2"):
                            messages["Code"] = "OK";
                            strRandom = "666666";
                            break;
                        default:
                            messages = AliYunSMS.SendLoginVerifyCode(mobile, strRandom);
                            break;
                    }

                    // The provider's dictionary must contain "Code"; if it doesn't, a
                    // KeyNotFoundException is raised and the catch below handles it. Any value
                    // other than "OK" gives a 409 response and logs the provider's code as a
                    // failed record.
                    if (messages["Code"] != "OK")
                    {
                        APIUtility.AjaxFail("{\"verifycode\":\"\"}", "短信发送失败，确认是否发送太频繁", HttpStatusCode.Conflict, context);
                        sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), messages["Code"], false);
                        return;
                    }
                    // The successful record is written only after the provider accepted the
                    // message. If it returns 0 or less, the client gets a 409 even though the SMS
                    // may already have gone out.
                    int inserted = sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), strRandom, true);
                    if (inserted <= 0)
                    {
                        APIUtility.AjaxFail("{\"verifycode\":\"\"}", "插入记录失败", HttpStatusCode.Conflict, context);
                        sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), "插入记录错误", false);
                        return;
                    }
                    // This count includes the row that was just inserted for this mobile today.
                    ParamQuery query10 = ParamQuery.Instance()
                       .Select("code")
                       .From("sms_SendMsg")
                       .AndWhere("Moblie", mobile)
                       .AndWhere("DATEDIFF(DAY,SendTime,GETDATE())", 0);

                    List<object> lstmessages10 = sms.GetDynamicList(query10);
                    // Both branches give the same body, and the code appears in verifycode only in
                    // setting "2".
                    if (lstmessages10.Count > 2)
                    {
                        APIUtility.AjaxSuccess("{\"verifycode\":\"" + (setting.AliYunMsgSend == "2" ? strRandom : "") + "\"}", "发送成功", context);
                        return;
                    }
                    else
                    {
                        if (setting.AliYunMsgSend == "2")
                        {
                            APIUtility.AjaxSuccess("{\"verifycode\":\"" + strRandom + "\"}", "发送成功", context);
                        }
                        else
                        {
                            APIUtility.AjaxSuccess("{\"verifycode\":\"\"}", "发送成功", context);
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged with its message as a failed record. The catch itself
                // writes no response.
                sms.MsgInsert(mobile, ApiUtils.GetGUID(), TimeToken, ApiUtils.GetClientIp(), ex.Message, false);
            }
        }
        /// <summary>
        /// Succeeds when any row matches the mobile, the code and the time token; no age or
        /// IsSucceed condition is applied here. A missing row is replaced by an empty sms_SendMsg,
        /// whose empty GUID leads to the failure response with code "1".
        /// </summary>
        protected void CheckCode(HttpContext context)
        {
            HttpRequest request = context.Request;
            string mobile = request["mobile"];
            string keyvalue = request["keyvalue"];
            string createtime = request["createtime"];
            sms_SendMsgService service = new sms_SendMsgService();

            sms_SendMsg data = service.GetModel(ParamQuery.Instance().AndWhere("Moblie", mobile).AndWhere("Code", keyvalue)
                                                .AndWhere("TimeToken", createtime), true) ?? new sms_SendMsg();
            if (!string.IsNullOrEmpty(data.GUID))
            {
                APIUtility.AjaxSuccess("0", "验证成功", context);
            }
            else
            {
                APIUtility.AjaxFail("1", "验证码错误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        /// <summary>
        /// Returns HasWXReview, RespondentsMobile, Respondents and EvaluationCheck for the given
        /// workorderId, and writes the success response whether or not a row matched.
        /// </summary>
        protected void CheckEvaluation(HttpContext context)
        {
            string workOrderId = context.Request["workOrderId"];
            ParamQuery query = ParamQuery.Instance()
                .Select("HasWXReview,RespondentsMobile,Respondents,EvaluationCheck")
                .From("sms_workorder")
                .AndWhere("workorderId", workOrderId);
            var lstmessages = new sms_WorkOrderService().GetDynamic(query, true);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(lstmessages), "操作成功", context);
        }

    }


}
