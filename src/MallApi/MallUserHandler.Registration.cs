/*
 * Handles the member flow: sending an SMS verification code, registering a visitor against an
 * existing customer with that code, and listing a customer's cash coupons. SendVerifyCode
 * validates the mobile and client parameters and applies per-day limits by IP and by client
 * timestamp, unless the number is whitelisted. It then sends the code through the provider chosen
 * in the master settings and writes a sms_SendMsg row for nearly every outcome. RegisterVisit
 * depends on those rows: it finds today's code by the createtime value, uses the mobile stored
 * with that code to find the customer, and then inserts or updates the visitor.
 * GetUserCashCouponList reads coupons by mobile, optionally narrowed by a consumer found through
 * APPID and openid.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using Bralera.Messages;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 会员相关
    /// </summary>
    public partial class MallUserHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// 发送验证码
        /// </summary>
        public void SendVerifyCode(HttpContext context)
        {
            string Mobile = context.Request["mobile"];
            Bralera.Models.sms_SendMsgService cbll = new sms_SendMsgService();
            // A missing mobile becomes empty, so the length check below rejects it; random,
            // keyvalue and createtime stay empty when they are absent.
            Mobile = (Mobile ?? "").Trim();//手机号码
            string KeyValue = string.Empty;//微信公众号
            string CreateTime = string.Empty;//客户端创建时间戳
            string RanNum = string.Empty;//该时间戳下的随机数
            if (!string.IsNullOrEmpty(context.Request["random"]))
            {
                RanNum = context.Request["random"].Trim();
            }
            if (!string.IsNullOrEmpty(context.Request["keyvalue"]))
            {
                KeyValue = context.Request["keyvalue"].Trim();
            }
            if (!string.IsNullOrEmpty(context.Request["createtime"]))
            {
                CreateTime = context.Request["createtime"].Trim();
            }
            try
            {
                // Only the length is checked, so any 11 characters pass; each rejection sends the
                // reply first and then stores a failed record with the reason.
                if (string.IsNullOrEmpty(Mobile) || Mobile.Length != 11)
                {
                    APIUtility.AjaxFail("0", "手机号码格式错误", System.Net.HttpStatusCode.NotAcceptable, context);
                    cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), "手机号码格式错误", false);//插入记录
                    return;
                }
                // keyvalue only has to be present; createtime is needed because the timestamp
                // limit below matches it against TimeToken, and RegisterVisit later looks up the
                // code by that same value.
                if (string.IsNullOrEmpty(KeyValue) || string.IsNullOrEmpty(CreateTime))
                {
                    APIUtility.AjaxFail("0", "获取参数错误", System.Net.HttpStatusCode.NotAcceptable, context);
                    cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), "获取参数错误", false);//插入记录
                    return;
                }
                SiteSettings masterSetting = SettingsManager.GetMasterSettings(false);
                string MessageWhiteSheet = masterSetting.MessageWhiteSheet;//获取短信白名单
                bool IsWhiteSheet = false;//默认false
                if (MessageWhiteSheet != null && !string.IsNullOrEmpty(MessageWhiteSheet))//判断手机是否未测试白名单手机号
                {
                    // A whitelisted number skips both frequency checks below, but it is still sent
                    // to and recorded like any other number.
                    if (ApiUtils.InWhiteSheet(MessageWhiteSheet, Mobile))
                        IsWhiteSheet = true;
                }
                if (!IsWhiteSheet)
                {
                    //1.判断当前IP地址是否发送太频繁
                    ParamQuery pq = ParamQuery.Instance().Select("code").From("sms_SendMsg")
                        .AndWhere("IP", ApiUtils.GetClientIp())
                        .AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL)
                        .AndWhere("IsSucceed", true);
                    // Counts today's successful sends from the caller's IP, where a DateDiff of 0
                    // days means the same calendar day on the database clock; with 11 or more rows
                    // the request is refused, so one IP gets at most 11 successful sends per day.
                    List<object> ccc = cbll.GetDynamicList(pq);
                    if (ccc.Count > 10)//发送超过10次
                    {
                        APIUtility.AjaxFail("0", "发送太频繁", System.Net.HttpStatusCode.NotAcceptable, context);
                        cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), "当前IP地址发送太多次", false);//插入记录
                        return;
                    }
                    //2.判断客户端发送时间戳是否验证码太频繁
                    ParamQuery pq2 = ParamQuery.Instance().Select("code").From("sms_SendMsg")
                        .AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL)
                        .AndWhere("TimeToken", CreateTime);
                    // Unlike the IP check, this count does not filter on IsSucceed, so failed
                    // attempts with the same createtime also count toward the limit.
                    List<object> ccc2 = cbll.GetDynamicList(pq2);
                    if (ccc2.Count > 10)//发送超过10次
                    {
                        APIUtility.AjaxFail("0", "发送太频繁", System.Net.HttpStatusCode.NotAcceptable, context);
                        cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), "时间撮发送太多次", false);//插入记录
                        return;
                    }
                }

                //3.发送短信
                Dictionary<string, string> res = new Dictionary<string, string>();
                string code = ApiUtils.Str_char(6, false);
                // The provider is chosen by the AliYunMsgSend setting: "0" and any unknown value
                // use AliYunSMS, "1" uses SendYunMessage, and "2" sends nothing, reports OK and
                // replaces the generated code with the fixed 666666.
                switch (masterSetting.AliYunMsgSend)
                {
                    case "0":
                        res = AliYunSMS.SendLoginVerifyCode(Mobile, code);
                        break;
                    case "1":
                        res = SendYunMessage.getSMSCallBack(Mobile, code);
                        break;
                    case "2":
                        res = new Dictionary<string, string> { { "Code", "OK" } };
                        code = "666666";
                        break;
                    default:
                        res = AliYunSMS.SendLoginVerifyCode(Mobile, code);
                        break;
                }
                // The provider result must contain a Code key; any value other than OK counts as a
                // failure, is answered with 409, and is stored with that code as the record text.
                if (res["Code"] != "OK")//发送失败
                {
                    APIUtility.AjaxFail("{\"verifycode\":\"\"}", "短信发送失败，确认是否发送太频繁", System.Net.HttpStatusCode.Conflict, context);
                    cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), res["Code"], false);//插入记录
                    return;
                }
                else
                {
                    // The real code is stored with IsSucceed true; a non-positive id means the
                    // insert failed, which is answered with 409 and logged as another failed row.
                    int newid = cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), code, true);//插入记录
                    if (newid <= 0)
                    {
                        APIUtility.AjaxFail("{\"verifycode\":\"\"}", "插入记录失败", System.Net.HttpStatusCode.Conflict, context);
                        cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), "插入记录错误", false);//插入记录
                        return;
                    }
                    else //判断该手机号码当天发送验证码是否超过3次
                    {
                        // This count includes the row just inserted, so resl.Count > 2 holds from
                        // the third send to this number today; isview is then "1", as it always is
                        // under setting "2", and "0" otherwise.
                        ParamQuery query = ParamQuery.Instance().Select("code").From("sms_SendMsg")
                            .AndWhere("Moblie", Mobile)
                            .AndWhere("DATEDIFF(DAY,SendTime,GETDATE())", 0);
                        List<object> resl = cbll.GetDynamicList(query);
                        if (resl.Count > 2)//超过3次
                        {
                            APIUtility.AjaxSuccess("{\"verifycode\":\"" + code + "\",\"isview\":\"1\"}", "发送成功", context);
                        }
                        else
                        {
                            if (masterSetting.AliYunMsgSend == "2")
                            {
                                APIUtility.AjaxSuccess("{\"verifycode\":\"" + code + "\",\"isview\":\"1\"}", "发送成功", context);
                            }
                            else
                            {
                                APIUtility.AjaxSuccess("{\"verifycode\":\"" + code + "\",\"isview\":\"0\"}", "发送成功", context);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is stored as a failed record with its message; no reply is written
                // here, so the response holds only what was written before the throw.
                cbll.MsgInsert(Mobile, ApiUtils.GetGUID(), CreateTime, ApiUtils.GetClientIp(), ex.Message, false);//插入记录
            }
        }

        /// <summary>
        /// 用户注册,返回用户信息
        /// </summary>
        protected void RegisterVisit(HttpContext context)
        {
            #region 基本验证（访客，验证码）

            // createtime is the same client value sent to SendVerifyCode and is the only key used
            // to find the code; VisitMobile plays no part in that lookup.
            string TimeToken = (context.Request["createtime"] ?? "").Trim();
            if (string.IsNullOrEmpty(TimeToken))
            {
                APIUtility.AjaxFail("0", "createtime不能为空", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            string VisitMobile = context.Request["VisitMobile"];
            if (string.IsNullOrEmpty(VisitMobile))
            {
                APIUtility.AjaxFail("0", "访客号码不能为空", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            string code = context.Request["Code"];
            if (string.IsNullOrEmpty(code))
            {
                APIUtility.AjaxFail("0", "验证码不能为空", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Takes one of today's sms_SendMsg rows with this TimeToken; if there is none, the
            // empty model has a null Code and the request is refused. Codes must match exactly,
            // including case.
            sms_SendMsg sendModel = new sms_SendMsgService().GetModel(
                   ParamQuery.Instance().Select("top 1 Code,Moblie")
                       .AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL)
                       .AndWhere("TimeToken", TimeToken), true) ?? new sms_SendMsg();
            if (string.IsNullOrEmpty(sendModel.Code) || sendModel.Code != code)
            {
                APIUtility.AjaxFail("0", "验证码不匹配", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            #endregion

            #region  查询是否存在客户信息
            //查询是否存在客户信息
            string safeMobile = (sendModel.Moblie ?? "").Replace("'", "''");
            // The customer is found by the mobile stored with the code, not by VisitMobile; single
            // quotes are doubled because the value is placed inside SQL text. Mobile, tel and
            // SpareMobile match as substrings and Phone must be equal, so one stored mobile can
            // match several customers, and the row returned first is used.
            sms_Consumer consumer = new sms_ConsumerService().GetModel(
                ParamQuery.Instance()
                .Select("ConsumerID")
                .AndWhere("", "(Mobile like '%" + safeMobile + "%' or tel like '%" + safeMobile + "%' or Phone='" + safeMobile + "' or SpareMobile like '%" + safeMobile + "%')", Cp.SQL)
                .AndWhere("Deleted", 0)
                , true) ?? new sms_Consumer();
            // The empty fallback model has no ConsumerID, so no matching customer ends the request
            // with 406.
            if (string.IsNullOrEmpty(consumer.ConsumerID))
            {
                APIUtility.AjaxFail("0", "该号码不存在客户档案", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            string ConsumerID = consumer.ConsumerID;

            #endregion

            sms_ConsumerVisitorService service = new sms_ConsumerVisitorService();
            string VisitNickName = context.Request["NickName"] ?? "";
            // A visitor is keyed by VisitMobile plus ConsumerID among non-deleted rows; the empty
            // fallback has ID 0, which selects the insert branch.
            sms_ConsumerVisitor visitM = service.GetModel(ParamQuery.Instance().Select("ID,NickName,MicroOpenID")
                .AndWhere("Mobile", VisitMobile)
                .AndWhere("ConsumerID", ConsumerID)
                .AndWhere("Deleted", 0), true) ?? new sms_ConsumerVisitor();
            //不存在时插入注册信息 
            if (visitM.ID == 0)
            {
                // A new visitor records VisitMobile as both creator and updater, and OpenId
                // defaults to empty.
                service.Insert(ParamInsert.Instance()
                    .Column("Mobile", VisitMobile)
                    .Column("NickName", VisitNickName)
                    .Column("ConsumerID", ConsumerID)
                    .Column("CreateDate", DateTime.Now)
                    .Column("UpdateDate", DateTime.Now)
                    .Column("CreatePerson", VisitMobile)
                    .Column("UpdatePerson", VisitMobile)
                    .Column("MicroOpenID", context.Request["OpenId"] ?? "")
                    );

            }
            else//存在时更新注册信息 
            {
                ParamUpdate update = ParamUpdate.Instance();
                // NickName and MicroOpenID are changed only when a value is given and differs from
                // the stored one; UpdatePerson is always set, so the update always has at least
                // one column.
                if (VisitNickName != "" && VisitNickName != visitM.NickName) update.Column("NickName", VisitNickName);
                string weixinOpenID = context.Request["OpenId"] ?? "";
                if (weixinOpenID != "" && weixinOpenID != visitM.MicroOpenID) update.Column("MicroOpenID", weixinOpenID);
                service.Update(update.Column("UpdatePerson", VisitMobile).AndWhere("ID", visitM.ID));
            }
            // Both branches answer "1" without checking the result of the insert or the update.
            APIUtility.AjaxSuccess("1", "操作成功", context);

        }

        /// <summary>
        /// 根据客户手机获取红包优惠券数据
        /// </summary>
        protected void GetUserCashCouponList(HttpContext context)
        {
            #region  参数验证
            string Mobile = context.Request["Mobile"]; ;
            // Only Mobile is required; an empty coupon list is still returned as a success.
            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "客户号码不能为空", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            string KeyValue = "";
            string openid = context.Request["openid"] ?? "";//时传入openid
            string appid = context.Request["APPID"] ?? "";//商户APPID
            string Organize = "";
            // openid is looked up only when an APPID is given. KeyValue stays empty unless a
            // non-deleted consumer has that OpenID, in which case its ConsumerID is passed along
            // with the mobile.
            if (!string.IsNullOrEmpty(appid))
            {
                dynamic ddd = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appid), true);
                if (ddd != null)
                {
                    Organize = ddd.Organize;
                }
                if (!string.IsNullOrEmpty(openid))
                {
                    dynamic dddd = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().AndWhere("OpenID", openid).AndWhere("Deleted", false), true);
                    if (dddd != null)
                    {
                        KeyValue = dddd.ConsumerID;
                    }
                }
            }
            #endregion

            dynamic res = new sms_ConsumerService().GetCashCouponList(Mobile, KeyValue);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(res), "操作成功", context);
        }



    }
}
