/*
 * Handles the mall's SMS-code login API: it sends verification codes, checks a code to log a
 * consumer in or register one, swaps a WeChat code for account data, and records a visitor against
 * a consumer's file. HandleHttpGET and HandleHttpPOST pick the method by the apiKey string. The
 * shared state is the sms_SendMsg table. SendVerifyCode writes a row for every attempt. login and
 * RegisterVisit later look for a successful row from the same day that matches the code and the
 * client's createtime token. A client must therefore call SendVerifyCode first and then send the
 * same createtime value back with the code.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public class SupplyHandler : MallBaseHandler
    {
        /// <summary>
        /// GET requests reach SendVerifyCode, PostCode or RegisterVisit; an apiKey matching none of
        /// the cases falls through, and this method writes no response for it.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "SendVerifyCode":
                    SendVerifyCode(context);
                    break;
                case "PostCode":
                    PostCode(context);
                    break;
                case "RegisterVisit":
                    RegisterVisit(context);
                    break;
            }
        }

        /// <summary>
        /// POST accepts only login and PostCode, so SendVerifyCode and RegisterVisit are reachable
        /// by GET alone.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "login":
                    login(context);
                    break;
                case "PostCode":
                    PostCode(context);
                    break;
            }
        }

        /// <summary>
        /// Passes a WeChat "code" request value to ApiUtils and returns the message string it
        /// produces as the success payload; an empty or missing code is rejected before any call is
        /// made.
        /// </summary>
        public void PostCode(HttpContext context)
        {
            if (!String.IsNullOrEmpty(context.Request["code"]))
            {
                string Nick = string.Empty;
                string OpenId = string.Empty, AccessToken = string.Empty, HeadImgUrl = string.Empty, WxUnionId = string.Empty;
                // The nick, openid, token, avatar and union-id values are filled through ref
                // parameters, but only the returned msg goes back to the client.
                string msg = ApiUtils.GetOpenIdInMallWxAppByCode(context.Request["code"], ref Nick, ref OpenId, ref AccessToken, ref HeadImgUrl, ref WxUnionId);
                APIUtility.AjaxSuccessMsg(msg, "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "code 不能为空!", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        /// <summary>
        /// Logs in by SMS code: the "password" field carries the verification code, and
        /// "createtime" must equal the token sent to SendVerifyCode. An unknown mobile is
        /// registered as a new consumer; a known one may get the openid attached.
        /// </summary>
        public void login(HttpContext context)
        {
            string Mobile = context.Request["mobile"];
            string Code = context.Request["password"];
            string TimeToken = context.Request["createtime"];
            string openid = context.Request["openid"];
            string Name = context.Request["name"];
            if (string.IsNullOrEmpty(Mobile) || string.IsNullOrEmpty(Code))
            {
                APIUtility.AjaxFail("0", "用户名或验证码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            else
            {
                sms_SendMsgService msgService = new sms_SendMsgService();
                // A code matches only a row with the same mobile (column Moblie), code and
                // TimeToken that was marked successful and sent on the current calendar day, so a
                // code from yesterday fails even if it was sent a minute before midnight.
                sms_SendMsg msgModel = msgService.GetModel(ParamQuery.Instance().AndWhere("Moblie", Mobile).AndWhere("Code", Code).AndWhere("TimeToken", TimeToken).AndWhere("IsSucceed", true).AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL), true);
                // A model with no GUID is treated as "no matching row", which yields the
                // wrong-code reply.
                if (string.IsNullOrEmpty(msgModel.GUID))
                {
                    APIUtility.AjaxFail("0", "验证码错误!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                sms_ConsumerService service = new sms_ConsumerService();
                // The trimmed mobile has its single quotes doubled so it can be placed inside the
                // quoted literals of the raw SQL fragment on the next line.
                string safeMobile = Mobile.Trim().Replace("'", "''");
                // Searches non-deleted consumers by an exact Mobile or Phone match or by tel
                // containing the number.
                sms_Consumer worker = service.GetModel(ParamQuery.Instance().AndWhere("Deleted", "0").AndWhere("Mobile", "(Mobile = '" + safeMobile + "' or tel like '%" + safeMobile + "%' or Phone='" + safeMobile + "' )", Cp.SQL), true);
                // Both a null result and a row without ConsumerID count as "not registered", and
                // the new-consumer path runs in either case.
                if (worker == null || string.IsNullOrEmpty(worker.ConsumerID))
                {
                    if (worker == null)
                    {
                        worker = new sms_Consumer();
                    }
                    // Builds the new ConsumerID from the "KH" prefix and a yymmdd date pattern
                    // over sms_Consumer.ConsumerID; the same key goes into the in-memory worker
                    // and the inserted row.
                    string tosearchkey = new sms_ConsumerService().StoreKeyWithType("KH", "yymmdd",5, "sms_Consumer", "ConsumerID");
                    worker.ConsumerID = tosearchkey;
                    worker.WeiXinBindMobile = Mobile;
                    worker.Name = Name;
                    worker.Mobile = Mobile;
                    int success = service.Insert(ParamInsert.Instance().Column("Name", Name).Column("ConsumerID", tosearchkey).Column("mobile", Mobile).Column("WeiXinBindMobile", Mobile).Column("IsWeiXinUser", 2).Column("MicroOpenID", openid).Column("Deleted", 0).Column("BindCreateDate", DateTime.Now));
                }
                else
                {
                    // For an existing consumer the openid is handled only when the request
                    // supplies one; otherwise nothing is written.
                    if (!string.IsNullOrEmpty(context.Request["openid"]))
                    {
                        //拼接openid
                        if (!string.IsNullOrEmpty(worker.MicroOpenID))
                        {
                            // Several openids are kept comma-separated on the returned worker
                            // object, for example "a1" plus "b2" gives "a1,b2".
                            worker.MicroOpenID = worker.MicroOpenID + "," + openid;
                        }
                        else
                        {
                            worker.MicroOpenID = openid;
                        }
                        service.Update(ParamUpdate.Instance().Column("MicroOpenID", openid).AndWhere("ConsumerID", worker.ConsumerID));
                    }
                }
                // The JSON is built by string concatenation: the serialized worker is followed by
                // the createtime and openid echoed back as plain strings.
                APIUtility.AjaxSuccess("{\"worker\":" + Newtonsoft.Json.JsonConvert.SerializeObject(worker) + ", \"createtime\":\"" + TimeToken + "\", \"openID\":\"" + openid + "\"}", "操作成功", context);
            }
        }

        /// <summary>
        /// Sends a verification code after checking the mobile and the request parameters and
        /// applying two daily limits. Every rejection, provider failure or exception is logged
        /// through MsgInsert with IsSucceed false and the reason stored in the slot that holds the
        /// code on success.
        /// </summary>
        protected void SendVerifyCode(HttpContext context)
        {
            string phoneNum = context.Request["mobile"];
            sms_SendMsgService service = new sms_SendMsgService();
            phoneNum = (phoneNum ?? string.Empty).Trim();
            string signValue = string.Empty, timeToken = string.Empty;
            if (!string.IsNullOrEmpty(context.Request["keyvalue"]))
            {
                signValue = context.Request["keyvalue"].Trim();
            }
            if (!string.IsNullOrEmpty(context.Request["createtime"]))
            {
                timeToken = context.Request["createtime"].Trim();
            }
            try
            {
                // The only format check is a length of exactly 11 characters after trimming.
                if (string.IsNullOrEmpty(phoneNum) || phoneNum.Length != 11)
                {
                    APIUtility.AjaxFail("0", "手机号码格式错误", HttpStatusCode.NotAcceptable, context);
                    service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), "手机号码格式错误", false);
                    return;
                }

                if (string.IsNullOrEmpty(signValue) || string.IsNullOrEmpty(timeToken))
                {
                    APIUtility.AjaxFail("0", "获取参数错误", HttpStatusCode.NotAcceptable, context);
                    service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), "获取参数错误", false);
                    return;
                }

                // Counts today's successful sends from the caller's IP.
                ParamQuery paramQueryIPMaxSucceed = ParamQuery.Instance()
                .Select("code").From("sms_SendMsg")
                .AndWhere("IP", ApiUtils.GetClientIp())
                .AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL)
                .AndWhere("IsSucceed", true); ;
                List<dynamic> getByIPMaxSucceed = service.GetDynamicList(paramQueryIPMaxSucceed);
                // More than three is rejected, so one IP gets at most four successful sends per
                // calendar day: with 3 prior rows the send goes ahead, with 4 it is refused.
                if (getByIPMaxSucceed.Count > 3)
                {
                    APIUtility.AjaxFail("0", "发送太频繁", HttpStatusCode.NotAcceptable, context);
                    service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), "当前IP地址发送太多次", false);
                    return;
                }
                // This query has no IsSucceed filter, so the failure rows this method logs also
                // count against the createtime token's daily limit of four.
                ParamQuery paramQueryTimeToken = ParamQuery.Instance()
                .Select("code").From("sms_SendMsg")
                .AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL)
                .AndWhere("TimeToken", timeToken);
                List<dynamic> getTimeToken = service.GetDynamicList(paramQueryTimeToken);
                if (getTimeToken.Count > 3)
                {
                    APIUtility.AjaxFail("0", "发送太频繁", HttpStatusCode.NotAcceptable, context);
                    service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), "时间撮发送太多次", false);
                    return;
                }
                Dictionary<string, string> dict = new Dictionary<string, string>();
                //发送信息
                string codeString = ApiUtils.Str_char(6, false);
                var settings = SettingsManager.GetMasterSettings(false);
                // "0" and any unlisted value use AliYunSMS and "1" uses SendYunMessage; both
                // return a dictionary. "2" sends nothing and only fakes an "OK" result.
                switch (settings.AliYunMsgSend)
                {
                    case "0":
                        dict = Messages.AliYunSMS.SendLoginVerifyCode(phoneNum, codeString);
                        break;
                    case "1":
                        dict = Bralera.Utils.SendYunMessage.getSMSCallBack(phoneNum, codeString);
                        break;
                    case "2":
                        dict.Add("Code", "OK");
                        codeString = "666666";
                        break;
                    default:
                        dict = Messages.AliYunSMS.SendLoginVerifyCode(phoneNum, codeString);
                        break;
                }
                // Reading dict["Code"] assumes the provider put a "Code" key in the dictionary; a
                // missing key throws and lands in the catch below.
                if (dict["Code"] != "OK")
                {
                    APIUtility.AjaxFail("{\"verifycode\":\"\"}", "短信发送失败，确认是否发送太频繁", HttpStatusCode.Conflict, context);
                    service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), dict["Code"], false);
                }
                else
                {
                    // The code is stored only after the provider reports OK; login and
                    // RegisterVisit match against this row's Code, TimeToken and IsSucceed.
                    int successInsert = service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), codeString, true);
                    if (successInsert <= 0)
                    {
                        APIUtility.AjaxFail("{\"verifycode\":\"\"}", "插入记录失败", HttpStatusCode.Conflict, context);
                        service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), "插入记录错误", false);
                    }
                    else
                    {
                        // Only in mode "2" is the code returned in the response; in other modes
                        // verifycode is empty and the user must read the SMS.
                        if (settings.AliYunMsgSend == "2")
                        {
                            APIUtility.AjaxSuccess("{\"verifycode\":\"" + codeString + "\"}", "发送成功", context);
                        }
                        else
                        {
                            APIUtility.AjaxSuccess("{\"verifycode\":\"\"}", "发送成功", context);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The exception message is logged as a failed send, but no response is written on
                // this path.
                service.MsgInsert(phoneNum, ApiUtils.GetGUID(), timeToken, ApiUtils.GetClientIp(), e.Message, false);
            }
        }

        /// <summary>
        /// 登记访问
        /// </summary>
        /// <param name="context"></param>
        protected void RegisterVisit(HttpContext context)
        {
            // The createtime token is trimmed here as in SendVerifyCode, while VisitMobile and
            // Code are used as received.
            string timeToken = (context.Request["createtime"] ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(timeToken))
            {
                APIUtility.AjaxFail("0", "createtime不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string visitMobile = context.Request["VisitMobile"];
            if (string.IsNullOrEmpty(visitMobile))
            {
                APIUtility.AjaxFail("0", "访客号码不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string Code = context.Request["Code"];
            if (string.IsNullOrEmpty(Code))
            {
                APIUtility.AjaxFail("0", "验证码不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }

            sms_SendMsgService service = new sms_SendMsgService();
            string sql = "top 1 Code,Moblie";
            // Selects only Code and Moblie from the top successful row sent today that has this
            // token and code.
            sms_SendMsg model = service.GetModel(ParamQuery.Instance().Select(sql).AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL).AndWhere("TimeToken", timeToken).AndWhere("Code", Code).AndWhere("IsSucceed", true), true);
            // The null-conditional also handles a null model; the second comparison re-checks the
            // code against the value that was returned.
            if (string.IsNullOrEmpty(model?.Code) || model.Code != Code)
            {
                APIUtility.AjaxFail("0", "验证码不匹配", HttpStatusCode.NotAcceptable, context);
                return;
            }
            sms_ConsumerService csumerService = new sms_ConsumerService();
            // The mobile comes from the SMS row, not from the request, so the consumer found is
            // the one whose number received the code; quotes are doubled because the value goes
            // into raw SQL.
            string safeMoblie = model.Moblie == null ? null : model.Moblie.Replace("'", "''");
            // Unlike login, this search matches Mobile, tel and SpareMobile by containment and
            // Phone exactly, and it does not filter on Deleted.
            sms_Consumer csumerMode = csumerService.GetModel(ParamQuery.Instance().Select("ConsumerID").AndWhere("", "(Mobile like '%" + safeMoblie + "%' or tel like '%" + safeMoblie + "%' or Phone='" + safeMoblie + "' or SpareMobile like '%" + safeMoblie + "%')", Cp.SQL), true);
            if (string.IsNullOrEmpty(csumerMode?.ConsumerID))
            {
                APIUtility.AjaxFail("0", "该号码不存在客户档案", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var ConsumerID = csumerMode.ConsumerID;
            sms_ConsumerVisitorService visitorService = new sms_ConsumerVisitorService();
            string NickName = context.Request["NickName"] == null ? "" : context.Request["NickName"];
            // A visitor is identified by the pair of visitor mobile and ConsumerID among
            // non-deleted rows; ID 0 means no row was found.
            sms_ConsumerVisitor model1 = visitorService.GetModel(ParamQuery.Instance().Select("ID,NickName,MicroOpenID").AndWhere("Mobile", visitMobile).AndWhere("ConsumerID", ConsumerID).AndWhere("Deleted", 0), true);
            if (model1 == null || model1.ID == 0)
            {
                // A new visitor gets the same timestamp for create and update and uses the visitor
                // mobile as both creator and updater; a missing NickName or OpenId is stored as an
                // empty string.
                visitorService.Insert(ParamInsert.Instance()
                    .Column("Mobile", visitMobile)
                    .Column("NickName", NickName)
                    .Column("ConsumerID", ConsumerID)
                    .Column("CreateDate", DateTime.Now)
                    .Column("UpdateDate", DateTime.Now)
                    .Column("CreatePerson", visitMobile)
                    .Column("UpdatePerson", visitMobile)
                    .Column("MicroOpenID", context.Request["OpenId"] == null ? "" : context.Request["OpenId"]));
            }
            else
            {
                ParamUpdate paramUpdate = ParamUpdate.Instance();
                // NickName and MicroOpenID are overwritten only when the new value is non-empty
                // and differs, so an empty request value never clears a stored one.
                if (NickName != "" && NickName != model1.NickName)
                    paramUpdate.Column("NickName", NickName);
                string openid = context.Request["OpenId"] == null ? "" : context.Request["OpenId"];
                if (openid != "" && openid != model1.MicroOpenID)
                    paramUpdate.Column("MicroOpenID", openid);
                // UpdatePerson is always set, so the update has at least one column even when
                // neither NickName nor MicroOpenID changed.
                visitorService.Update(paramUpdate.Column("UpdatePerson", visitMobile).AndWhere("ID", model1.ID));
            }

            APIUtility.AjaxSuccess("1", "操作成功", context);
        }

        /// <summary>
        /// Returns false, so ASP.NET creates a fresh handler instance for each request instead of
        /// reusing one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
