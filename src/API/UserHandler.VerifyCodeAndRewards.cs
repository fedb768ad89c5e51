/*
 * Sends login verification codes to known workers or platform users, records changes to a
 * customer's points, and records coupon claims. sendVerifyCode validates its inputs and confirms
 * that the number exists. It then either answers at once for white-listed numbers or sends through
 * the provider chosen by AliYunMsgSend, logging each attempt in sms_SendMsg.
 * PostIntegralChangeInfo requires the stored points key and finds the customer by phone. It may
 * read a second phone's points from a remote service, blocks repeat sign-ins and registrations,
 * writes or updates history and then stores the new total. PostCashCouponChangeInfo runs only when
 * the SupplyNewCashCoupon setting is "1". It inserts the claimed coupon and hands the listed open
 * coupons to the claimant.
 */
namespace Bralera.Web.WebAPI.API
{
    using Newtonsoft.Json;
    using System;
    using System.Net;
    using System.Web;
    using Bralera.Core;
    using Bralera.Messages;
    using Bralera.Models;
    using Bralera.Utils;
    using System.Collections.Generic;

    public partial class UserHandler : Bralera.Web.WebAPI.API.BaseHandler 
    {
        /// <summary>
        /// Replies go through APIUtility. Every path that gets past the checks writes one
        /// sms_SendMsg row under Method "workerlogin".
        /// </summary>
        protected void sendVerifyCode(HttpContext context)
        {
            SiteSettings masterSettings = SettingsManager.GetMasterSettings(false);
            string mobile = context.Request["mobile"];
            string keyvalue = string.Empty;
            string createtimeString = string.Empty;
            // The length check runs on the untrimmed value, so surrounding spaces count toward the
            // 11 characters.
            if (string.IsNullOrEmpty(mobile) || (mobile.Length != 11)) //手机号码格式错误
            {
                APIUtility.AjaxFail("0", "手机号码格式错误", HttpStatusCode.NotAcceptable, context);
                return;
            }
            mobile = mobile.Trim();
            if (!string.IsNullOrEmpty(context.Request["keyvalue"]))
            {
                keyvalue = context.Request["keyvalue"].Trim();
            }
            if (!string.IsNullOrEmpty(context.Request["createtime"]))
            {
                createtimeString = context.Request["createtime"].Trim();
            }
            // Both keyvalue and createtime must be present. Only createtime is stored later, as
            // TimeToken.
            if (string.IsNullOrEmpty(keyvalue) || string.IsNullOrEmpty(createtimeString))
            {
                APIUtility.AjaxFail("0", "获取参数错误", HttpStatusCode.NotAcceptable, context);
                return;
            }


            //查询账户是否为业务员
            View_WorkerLogin worker = new View_WorkerLoginService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", mobile), true);
            // The same two-step lookup as login, first worker and then platform user, but here
            // only existence is checked.
            if (worker == null || string.IsNullOrEmpty(worker.WorkerCode))
            {
                //查询账户是否为平台用户
                sys_user sysuser = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", mobile), true);
                if (sysuser == null || string.IsNullOrEmpty(sysuser.UserCode))
                {
                    APIUtility.AjaxFail("0", "该号码无权限访问，请联系平台核实", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
            }

            // Produces a 6-character code. Some branches below replace it with the fixed code.
            string verifycode = ApiUtils.Str_char(6, false);
            Dictionary<string, string> smssendresult = new Dictionary<string, string>();
            string strmsgwhite = ""; 
            if (masterSettings.MessageWhiteSheet != null && !string.IsNullOrEmpty(masterSettings.MessageWhiteSheet))
            {
                strmsgwhite = masterSettings.MessageWhiteSheet;   
            }
            // White-listed numbers get the reply first with the fixed code and isview "1". No SMS
            // is sent, and the row is logged afterwards.
            if (ApiUtils.InWhiteSheet(strmsgwhite, mobile))
            {
                APIUtility.AjaxSuccess("{\"verifycode\":\"666666\",\"isview\":\"1\"}", "操作成功", context);
                int res = new sms_SendMsgService().Insert(ParamInsert.Instance()
                        .Column("GUID", ApiUtils.GetGUID())
                        .Column("Moblie", mobile)
                        .Column("SendTime", DateTime.Now)
                        .Column("Code", "666666")
                        .Column("Method", "workerlogin")
                        .Column("TimeToken", createtimeString)
            .Column("IP", ApiUtils.GetClientIp()));
            }
            else
            {
                // Mode "2" sends nothing and forces the fixed code. An unknown mode falls to the
                // same provider as "0".
                switch (masterSettings.AliYunMsgSend)
                {
                    case "0":
                        smssendresult = AliYunSMS.SendLoginVerifyCode(mobile, verifycode);
                        break;
                    case "1":
                        smssendresult = SendYunMessage.getSMSCallBack(mobile, verifycode);
                        break;
                    case "2":
                        smssendresult = new Dictionary<string, string>();
                        smssendresult.Add("Code", "OK");
                        verifycode = "666666"; //游客模式，不走短信验证码
                        break;
                    default:
                        smssendresult = AliYunSMS.SendLoginVerifyCode(mobile, verifycode);
                        break;
                }
                // Each branch must yield a dictionary with a "Code" key, and only "OK" counts as
                // sent.
                if (smssendresult["Code"] != "OK")
                {
                    // On failure the provider code and the generated code are stored joined, so
                    // "ERR" and "123456" become "ERR123456".
                    int reslt = new sms_SendMsgService().Insert(ParamInsert.Instance()
                        .Column("GUID", ApiUtils.GetGUID())
                        .Column("IsSucceed", false)
                        .Column("Moblie", mobile)
                        .Column("SendTime", DateTime.Now)
                        .Column("Code", smssendresult["Code"] + verifycode)
                        .Column("Method", "workerlogin")//验证码能导致操作为workerlogin
                        .Column("TimeToken", createtimeString)
                        .Column("IP", ApiUtils.GetClientIp()));
                    APIUtility.AjaxFail("{\"verifycode\":\"\"}", "短信发送失败", HttpStatusCode.Conflict, context);
                }
                else
                {
                    int iRes = new sms_SendMsgService().Insert(ParamInsert.Instance()
                        .Column("GUID", ApiUtils.GetGUID())
                        .Column("IsSucceed", true)
                        .Column("Moblie", mobile)
                        .Column("SendTime", DateTime.Now)
                        .Column("Code", verifycode)
                        .Column("Method", "workerlogin")
                        .Column("TimeToken", createtimeString)
                        .Column("IP", ApiUtils.GetClientIp()));
                    // The SMS has already gone out at this point. A failed log insert still
                    // answers with a failure.
                    if (iRes <= 0)
                    {
                        APIUtility.AjaxFail("{\"verifycode\":\"\"}", "插入记录失败", HttpStatusCode.Conflict, context);
                    }
                    else
                    {
                        // isview tells the client whether verifycode in the reply is meant to be
                        // shown. Only the fixed code is returned in clear.
                        if (verifycode != "666666")
                        {

                            APIUtility.AjaxSuccess("{\"verifycode\":\"\",\"isview\":\"0\"}", "操作成功", context);
                        }
                        else
                        {
                            APIUtility.AjaxSuccess("{\"verifycode\":\"" + verifycode + "\",\"isview\":\"1\"}", "操作成功", context);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replies are raw JSON through Response.Write, with status 0 on success and 501 otherwise.
        /// </summary>
        protected void PostIntegralChangeInfo(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            string Key = context.Request["Key"];
            // Convert.ToInt32 turns a missing value into 0 and throws on non-numeric text. The
            // same holds for NowIntegral, Type and IsNotRepeat.
            int Integral = Convert.ToInt32(context.Request["Integral"]);//增减量
            int NowIntegral = Convert.ToInt32(context.Request["NowIntegral"]);//业务员APP显示积分
            int Type = Convert.ToInt32(context.Request["Type"]);
            string Description = context.Request["Description"];
            string OpenID = context.Request["OpenID"];     //微信OpenID
            string WorkOrderID = context.Request["WorkOrderID"] == null ? "" : context.Request["WorkOrderID"];   //工单ID，可为空
            int IsNotRepeat = context.Request["IsNotRepeat"] == null ? 0 : Convert.ToInt32(context.Request["IsNotRepeat"]);   //是否检测不允许积分增加，0为不检测，1为检测
            //1  通过Key关键字做校验

            sms_ConsumerService consumerService = new sms_ConsumerService();
            // An empty stored key rejects every request, whatever Key is posted.
            string secretKey = consumerService.GetIntegralKey();

            if (!string.IsNullOrEmpty(secretKey) && secretKey == Key)
            {
                // 2  通过消费者联系手机号查询消费者信息
                string safeMobile = (Mobile ?? "").Replace("'", "''");
                // Matches a non-deleted customer whose Mobile equals the number or whose Tel
                // contains it. No match yields an empty model, which fails the ConsumerID check
                // below.
                sms_Consumer reConsumer = consumerService.GetModel(ParamQuery.Instance().Select("ConsumerID,Name,Mobile,Tel,ConsumerIntegral")
                    .AndWhere("", " (Mobile='" + safeMobile + "' or Tel like '%" + safeMobile + "%') ", Cp.SQL)
                    .AndWhere("Deleted", 0), true) ?? new sms_Consumer();
                if (!string.IsNullOrEmpty(reConsumer.ConsumerID))
                {
                    // 3  检查是否存在多个手机号，并根据多个手机号，是否积分
                    GetIntegral reIntegral = new GetIntegral();
                    string IntegralTel = "";
                    int IsMorePhone = 0;
                    // A second phone counts only when both fields are set and differ. IntegralTel
                    // is whichever one was not posted.
                    if (!string.IsNullOrEmpty(reConsumer.Mobile) && !string.IsNullOrEmpty(reConsumer.Tel) && reConsumer.Mobile != reConsumer.Tel)
                    {
                        IntegralTel = Mobile == reConsumer.Mobile ? reConsumer.Tel : reConsumer.Mobile;

                        // Asks the remote CustomerIntegral endpoint for the points of the other
                        // phone.
                        string customerIntegralUrl = ZConfig.GetConfigString("WXShopAPI") + "UserHandler.ashx?api=CustomerIntegral&Mobile=" + IntegralTel + "&Key=" + secretKey + "&WorkOrderID=";
                        string reIntegralJson = OLWorkOrder.PostData("", customerIntegralUrl);

                        reIntegral = JsonConvert.DeserializeObject<GetIntegral>(reIntegralJson);
                        // If the reply deserializes to null, IntegralTel stays set to the other
                        // phone alone and IsMorePhone stays 0.
                        if (reIntegral != null)
                        {
                            if (IsNotRepeat == 1)
                            {
                                int CurIntegral = reIntegral.JiFen;
                                // Takes the remote balance plus the change when it is higher. With
                                // a remote balance of 120, a posted 100 and a change of 5, the
                                // result is 125. With a remote balance of 80 it stays 100.
                                NowIntegral = CurIntegral > NowIntegral ? CurIntegral + Integral : NowIntegral;
                            }
                            IsMorePhone = 1;
                            // Contact becomes "other,posted". For example "139...,138..." puts the
                            // other phone first.
                            IntegralTel = IntegralTel + "," + Mobile;
                        }

                    }
                    //4 添加积分历史记录
                    sms_ConsumerIntegralHistoryService consumerIntegralHistory = new sms_ConsumerIntegralHistoryService();
                    
                    /*工单完成后弹出签到加分*/
                    if(!string.IsNullOrEmpty(IntegralTel)){
                        // Type 2 is limited to one history row per customer per calendar day. The
                        // day range runs from today's date up to, but not including, tomorrow's.
                        if(Type == 2){
                            DateTime nowtime = DateTime.Now;
                            List<sms_ConsumerIntegralHistory> tmpList = consumerIntegralHistory.GetModelList(ParamQuery.Instance().Select("top 1 ID")
                                .AndWhere("Type",Type)
                                .AndWhere("InAcc",reConsumer.ConsumerID)
                                .AndWhere("", " (Intime >= '"+nowtime.ToShortDateString()+"'and Intime < '" + nowtime.AddDays(1).ToShortDateString() + "') ", Cp.SQL));
                            if(tmpList.Count > 0){
                                context.Response.Write("{\"data\":0,\"info\":\"您的账号中，已有号码在当日操作过签到\",\"status\":501,\"status\":501,\"NowIntegral\":" + reIntegral.JiFen.ToString() + ",\"Contact\":\"" + IntegralTel + "\",\"ConsumerID\":\"" + reConsumer.ConsumerID + "\"}");
                                return;
                            }
                        }
                        else if(Type == 6){
                            // Type 6 is refused if any history row of that type exists for the
                            // other phone, which is the first entry of IntegralTel.
                            List<sms_ConsumerIntegralHistory> tmpList2 = consumerIntegralHistory.GetModelList(ParamQuery.Instance().Select("top 1 ID")
                                .AndWhere("Type",Type)
                                .AndWhere("ClientMobile",IntegralTel.Split(',')[0]));
                            if(tmpList2.Count > 0){
                                context.Response.Write("{\"data\":0,\"info\":\"您的账号中，已有号码领取过注册\",\"status\":501,\"NowIntegral\":" + reIntegral.JiFen.ToString() + ",\"Contact\":\"" + IntegralTel + "\",\"ConsumerID\":\"" + reConsumer.ConsumerID + "\"}");
                                return;
                            }
                        }
                    }
                    
                    // Types 3 and 4 add no history row. Type 4 instead updates the balance and
                    // OpenID on the rows for the posted WorkOrderID.
                    if (Type != 4 && Type != 3)
                    {
                        consumerIntegralHistory.Insert(ParamInsert.Instance()
                                    .Column("ClientMobile", Mobile)
                                    .Column("Name", reConsumer.Name)
                                    .Column("Type", Type)
                                    .Column("OpenID", OpenID)
                                    .Column("DoJiFen", Integral)
                                    .Column("Description", Description)
                                    .Column("Intime", DateTime.Now)
                                    .Column("DeleteFlag", 0)
                                    .Column("NowIntegral", NowIntegral)
                                    .Column("InAcc", reConsumer.ConsumerID)
                        );
                    }
                    else
                    {

                        if (Type == 4)
                        {
                            consumerIntegralHistory.Update(ParamUpdate.Instance()
                                .Column("NowIntegral", NowIntegral)
                                .Column("OpenID", OpenID)
                                .AndWhere("DeleteFlag", 0)
                                .AndWhere("Type", Type)
                                .AndWhere("WorkOrderID", WorkOrderID));
                        }
                    }



                    // The customer's stored total is overwritten with NowIntegral only when it
                    // differs. The reply echoes NowIntegral either way.
                    if (NowIntegral != reConsumer.ConsumerIntegral || (reConsumer.ConsumerIntegral == 0 && NowIntegral>0))//5 检查是否要更新积分
                        consumerService.Update(ParamUpdate.Instance()
                                    .Column("ConsumerIntegral", NowIntegral)
                                    .AndWhere("ConsumerID", reConsumer.ConsumerID));
                    // 返回总积分调用值
                    context.Response.Write("{\"data\":1,\"info\":\"ok\",\"status\":0,\"NowIntegral\":" + NowIntegral.ToString() + ",\"IsMorePhone\":" + IsMorePhone.ToString() + ",\"Contact\":\"" + IntegralTel + "\",\"ConsumerID\":\"" + reConsumer.ConsumerID + "\"}");
                }
                else
                    context.Response.Write("{\"data\":0,\"info\":\"NotFoundConsumer\",\"status\":501}");
            }
            else
                context.Response.Write("{\"data\":0,\"info\":\"NotRightKey\",\"status\":501}");
        }


        /// <summary>
        /// Months uses Convert.ToInt32, so a missing value becomes 0 and non-numeric text throws.
        /// </summary>
        protected void PostCashCouponChangeInfo(HttpContext context)
        {
            string ConsumerID = context.Request["ConsumerID"];//消费者ID
            string CashCouponID = context.Request["CashCouponID"];//优惠券ID
            string CashCouponName = context.Request["CashCouponName"];//优惠券名称
            string ClientID = context.Request["ClientID"];//获取券的客户ID
            string State = context.Request["State"];//券状态
            int Months = Convert.ToInt32(context.Request["Months"]);//有效期月份
            string OpenID = context.Request["OpenID"];//微信OpenID
            string CashCouponMoney = context.Request["CashCouponMoney"];//券面额
            string CouponCode = context.Request["CouponCode"]; //优惠券码，领取消息用
            string ClientMobile = context.Request["ClientMobile"];//领取的客户手机号码
            string UseToMoney = context.Request["UseToMoney"];//满足消费额度
            string DealCode = context.Request["DealCode"];//给固定客户的券，该参数发来的时候为空

            SiteSettings masterSettings = SettingsManager.GetMasterSettings(false);
            string supplyNewCashCoup = masterSettings.SupplyNewCashCoupon;
            // Any setting other than "1", including empty, gets the permission failure reply.
            if (!string.IsNullOrEmpty(supplyNewCashCoup) && supplyNewCashCoup == "1")//平台账套有开启补充新券功能
            {
                // 1  通过客户手机 获取待插入客户的优惠券
                sms_ClientCashCouponListService clientCashCouponListService = new sms_ClientCashCouponListService();
                // Lists rows for this ConsumerID and State that have no claimant mobile yet and
                // whose EndDate is still in the future.
                List<sms_ClientCashCouponList> clientCashCouponList 
                    = clientCashCouponListService.GetModelList(ParamQuery.Instance()
                    .Select("ID,CashCouponID,DealCode")
                    .AndWhere("ConsumerID", ConsumerID ?? "")
                    .AndWhere("State", State)
                    .AndWhere("", " (ClientMobile is null or ClientMobile ='') and EndDate>'" + DateTime.Now.ToString() + "' ", Cp.SQL)
                );//增加查询向回填补新券的可选的新券列表，仅选有效时间之内的券 转入到页面返回

                // The array is built by hand. Two rows give [{..},{..}] once the trailing comma is
                // trimmed, and none give [].
                string jsonData = "[";

                if (clientCashCouponList.Count > 0)//领取的优惠券有可补充的新券
                {
                    foreach (sms_ClientCashCouponList tmp in clientCashCouponList)//按照string型转换String，页面接收新券信息
                    {
                        jsonData = jsonData + "{ \"CashCouponID\":\"" + tmp.CashCouponID.ToString() + "\" , \"DealCode\":\"" + tmp.DealCode + "\" },";
                    }

                }
                else
                {
                    new sys_WXTemplateService().GetWXTemplateByType("SendAddCashCoupon");
                }
                jsonData = jsonData.TrimEnd(',') + "]";//去掉最后多余的','

                // 2  插入已领取的优惠券
                int iRes = new sms_ConsumerService().AddCashCouponUtil(CashCouponID, CashCouponName, ClientID, State, Months
                                                                        , OpenID, CashCouponMoney, ClientMobile, CouponCode, UseToMoney, DealCode, ConsumerID);

                // The listed rows get the claimant only after the insert succeeds. Once
                // ClientMobile is set, a row drops out of the next listing.
                if (iRes > 0)
                {
                    foreach (sms_ClientCashCouponList tmp in clientCashCouponList)//回填新券的领取客户
                    {
                        clientCashCouponListService.Update(ParamUpdate.Instance()
                                    .Column("ClientID", ClientID)
                                    .Column("OpenID", OpenID)
                                    .Column("ClientMobile", ClientMobile)
                                    .AndWhere("ID", tmp.ID)
                        );
                    }

                    // ExtraData is the list taken before the insert, so it names the rows that
                    // were just given to this claimant.
                    context.Response.Write("{\"data\":1,\"info\":\"ok\",\"status\":0,\"ExtraData\":" + jsonData + "}");
                }
                else
                    context.Response.Write("{\"data\":0,\"info\":\"优惠券数据插入异常\",\"status\":501}");

            }
            else
                context.Response.Write("{\"data\":0,\"info\":\"没有开启有权限\",\"status\":501}");
        }
        /// <summary>
        /// Always false, so a caller reading it treats an instance as not reusable between
        /// requests.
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
