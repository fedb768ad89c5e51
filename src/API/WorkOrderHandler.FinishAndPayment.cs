/*
 * Takes HTTP API requests for finishing work orders, recording factory follow-up feedback,
 * checking finish codes and starting or checking order payments. Each public method reads its
 * inputs from context.Request, calls the model services and writes its reply through
 * APIUtility.AjaxSuccess or AjaxFail. The payment entry points first write a new PayOrderNum onto
 * the work order. They then build a payment request through YLPay, through WXAPI, or from an
 * offline pay-code image, and tie each gateway trade number to the work order through
 * sms_WXBillNoMapService. GetIsPay lets a client read back the payment fields afterwards, and
 * EncodeWorkOrder turns a view row's codes into display text.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Zephyr.Utils.YLPay;
using Newtonsoft.Json;
using System.Collections;



namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {

        /// <summary>
        /// 完工常规订单接口测试
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void FinishOrderTest(SecureWorker user, HttpContext context)
        {
            // context.Request looks up each key across the query string, form, cookies and server
            // variables, and a missing key yields null.
            string workOrderID = context.Request["WorkOrderID"];
            string PayBillNo = context.Request["PayBillNo"];
            string PayType = context.Request["PayType"];
            string UserRate = context.Request["UserRate"];
            string userSign = context.Request["UserSign"];
            string orderlist = context.Request["orderlist"];
            int result = 1;


            // The raw completion inputs are logged before any processing, so every call leaves a
            // trace even when completion fails. The work order ID goes into errorlevel, and the
            // rate, signature and order list go comma-joined into errormessage.
            new app_error_logService().Insert(ParamInsert.Instance().Column(app_error_log._.targetpage, "order").Column(app_error_log._.errortime, DateTime.Now).Column(app_error_log._.errorlevel, workOrderID).Column(app_error_log._.errormessage, UserRate + "," + userSign + "," + orderlist));

            // When the UseNetPort setting is "1", this server only relays: the request is
            // re-posted to the InternatAddress host and that host's reply is written back
            // unchanged. No local completion, push or result mapping runs.
            if (GetUseNetPort("UseNetPort") == "1")
            {

                // Each value is URL-encoded so that ampersands, equals signs or JSON inside
                // orderlist survive the form body. token and api are copied from the incoming
                // request so the target handler can authenticate and dispatch the same call.
                string Response = WebRequestHelper.PostData("orderlist=" + HttpUtility.UrlEncode(orderlist) + "&UserSign=" + HttpUtility.UrlEncode(userSign) + "&WorkOrderID=" + HttpUtility.UrlEncode(workOrderID) + "&PayBillNo=" + HttpUtility.UrlEncode(PayBillNo) + "&PayType=" + HttpUtility.UrlEncode(PayType) + "&UserRate=" + HttpUtility.UrlEncode(UserRate) + "&token=" + HttpUtility.UrlEncode(context.Request["token"]) + "&api=" + HttpUtility.UrlEncode(context.Request["api"]), GetUseNetPort("InternatAddress") + @"/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(Response);
            }
            else
            {

                // Complete returns a status code that picks the reply below. The empty strings,
                // "0" and null fill parameters this entry point does not supply.
                result = new sms_WorkOrderService().Complete(workOrderID, user.WorkerCode, user.WorkerName, UserRate, userSign, orderlist, "", "0", "", "",null);

                if (result > 0)
                {

                    // The evaluation push is sent only for a positive result, and it runs before
                    // the success reply is written.
                    new sys_WXPushRecordService().WXPushEvaluation(workOrderID);

                    APIUtility.AjaxSuccess("0", "完成工单成功！", context);
                }
                else if (result == -1)
                {
                    APIUtility.AjaxFail("0", "订单支付未完成,请确认!", HttpStatusCode.NotAcceptable, context);
                }
                else if (result == 0)
                {
                    APIUtility.AjaxFail("0", "信息异常,稍后再试!", HttpStatusCode.NotAcceptable, context);
                }
                else if (result == -2)
                {
                    APIUtility.AjaxFail("-2", "信息尚未提交完整，请重新提交", HttpStatusCode.NotAcceptable, context);

                }
            }
        }

        public void GetDtStatus(HttpContext context)
        {
            List<object> list = new List<object>();
            // Yields the value/text pairs of the SearchOrder code type, the same code type
            // SaveFactoryFeedBack uses to look up the text for a submitted DtStatus.
            list = new sys_codeService().GetValueTextListByType("SearchOrder");

         
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        /// <summary>
        /// 厂家跟进反馈
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SaveFactoryFeedBack(SecureWorker user, HttpContext context)
        {
            int info = 0;
            string workOrderID = context.Request["WorkOrderID"];
            string gdcontent = context.Request["GDContent"];

            string dtstatus = context.Request["DtStatus"];

            string picUrl = context.Request["picUrl"];
            string videoUrl = context.Request["videoUrl"];

            // Both the work order ID and the worker name must be non-empty. Otherwise info stays 0
            // and the failure reply carries "0" as its data.
            if (!string.IsNullOrEmpty(workOrderID) && !string.IsNullOrEmpty(user.WorkerName))
            {
                // The DtStatus column name comes from sms_WorkOrder's field list, not from the
                // feedback model. A positive return is treated as a successful insert.
                info = new sms_WorkOrderFactoryFeedBackService().Insert(
               ParamInsert.Instance().Column("OperateTime", DateTime.Now).
               Column(sms_WorkOrderFactoryFeedBack._.GDTime, DateTime.Now).
               Column(sms_WorkOrderFactoryFeedBack._.GDMan, user.WorkerName).
               Column(sms_WorkOrderFactoryFeedBack._.GDContent, gdcontent).
               Column(sms_WorkOrderFactoryFeedBack._.WorkOrderID, workOrderID).Column(sms_WorkOrder._.DtStatus, dtstatus));
                if (info > 0)
                {
                    // Finds the display text for dtstatus among the SearchOrder codes. An unknown
                    // status gives null here, and the ?. plus string concatenation then put an
                    // empty text into the remark instead of throwing.
                    var sys_code = new sys_codeService().GetModel(ParamQuery.Instance().AndWhere("CodeType", "SearchOrder").AndWhere("Code", dtstatus));                 
                    // The remark reads worker name, "跟进状态：", status text, a comma and the content.
                    // For example, worker "A", status text "B" and content "C" give "A跟进状态：B,C".
                    new sms_serviceLogService().Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderID).Column("OperateOrgnaize", user.OrganizeCode).Column("OperaterCode", user.WorkerName).Column("Remark", user.WorkerName + "跟进状态："+sys_code?.Text+ ","+ gdcontent).Column("videoUrl", videoUrl).Column("picUrl", picUrl).Column("OperateDate", DateTime.Now));

                }

            }

            // Success depends only on the feedback insert, because the service-log insert's result
            // is not checked.
            if (info > 0)
                APIUtility.AjaxSuccess("0", "跟进明细添加成功!", context);
            else
                APIUtility.AjaxFail(info.ToString(), "跟进明细添加失败!", HttpStatusCode.NotAcceptable, context);
        }

        public void ValidateFinishCode(HttpContext context)
        {
            string workOrderID = context.Request["WorkOrderID"];
            string finishCode = context.Request["FinishCode"];

            // A missing record is replaced by an empty model, so the check below fails with the
            // error reply instead of throwing.
            var model = new sms_WorkOrderFinishCodeService().GetModel(ParamQuery.Instance().AndWhere(sms_WorkOrderFinishCode._.WorkOrderID, workOrderID)) ?? new sms_WorkOrderFinishCode();


            // Passes only when the stored code equals the submitted one exactly (ordinal,
            // case-sensitive) and Status is "1". A null submitted code can never match, because
            // the stored code is required to be non-null.
            if (model.FinishCode != null && model.FinishCode == finishCode && !string.IsNullOrEmpty(model.Status) && model.Status == "1")
            {
                APIUtility.AjaxSuccess("0", "完工验证成功!", context);

            }
            else {
                APIUtility.AjaxFail("0", "验证码错误，完工验证失败!", HttpStatusCode.NotAcceptable, context);
            }

        }

        #region 20200221 二维码支付

        /// <summary>
        /// 二维码支付
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SYRIZO_QRCodePay(SecureWorker user, HttpContext context)
        {

            string wxappid = string.Empty;
            string sign = string.Empty;

            string workOrderID = context.Request["WorkOrderID"];
            
            
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "无法找到工单信息", HttpStatusCode.NotAcceptable, context);
                return;
            }
            try
            {

                // This "WS"-prefixed number is stored as PayOrderNum. It is separate from the
                // out_trade_no sent to the gateway below.
                string orderCode = "WS" + ApiUtils.GenerateId(DateTime.Now);
                string ServicePoint = "up";
                sms_WorkOrder work = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere(sms_WorkOrder._.WorkOrderID, workOrderID), true);
                // This single ServicePoint code selects the "down" channel, and every other value
                // uses "up". The channel is the first argument to PlaceOrder.
                if (work.ServicePoint == "0401020304")
                {
                    ServicePoint = "down";
                }
                // PayOrderNum is overwritten before the fee check, so even a zero-fee order gets a
                // new number.
                int retInt = new sms_WorkOrderService().Update(ParamUpdate.Instance().Column(sms_WorkOrder._.PayOrderNum, orderCode).AndWhere(sms_WorkOrder._.WorkOrderID, workOrderID));
                sms_ConsumerAddress con = new sms_ConsumerAddressService().GetModel(ParamQuery.Instance().AndWhere(sms_ConsumerAddress._.ID, work.ConsumerAddressId), true);
                sms_Consumer con2 = new sms_ConsumerService().GetModel(ParamQuery.Instance().AndWhere(sms_Consumer._.ConsumerID, work.ConsumerID), true);


                


                if (!string.IsNullOrEmpty(work.WorkOrderID) && work.GetUserFee > 0)
                {

                    string ip = context.Request.UserHostAddress;
                    if (ip.StartsWith("::"))
                        ip = "127.0.0.1";
                    string des = ApiUtils.FilterSpecial(con2.Name);
                    // The trade number is "SYRIZO_" followed by the 14-digit yyyyMMddHHmmss
                    // timestamp and six characters from GetRandom.
                    string out_trade_no = "SYRIZO_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ApiUtils.GetRandom(6);
                    // The fee is sent in hundredths. 12.34 becomes 1234, and Convert.ToInt32
                    // rounds halves to even, so 12.345 gives 1234.5 and then 1234.
                    OrderResponse response = YLPay.PlaceOrder(ServicePoint, work.WorkOrderID, out_trade_no, Convert.ToInt32(work.GetUserFee * 100), "(工单支付)" + des + "(" + ApiUtils.FilterSpecial(con.Mobile) + ")", ip, null);
                    // Any gateway status other than "0" is turned into an exception. The catch
                    // below then replies with the exception text.
                    if (response.status != "0")
                        throw new Exception(response.message);
                    //微信支付单和业务号关系
                    sms_WXBillNoMapService.GetInstance().InsertWxBillNoMap(out_trade_no, work.WorkOrderID, work.WorkerID);

                    // PayMoney is put on the response in whole currency units, not the hundredths
                    // sent to the gateway.
                    response.PayMoney = work.GetUserFee ;
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(response), "支付验证成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "工单信息有误或支付金额为零", HttpStatusCode.NotAcceptable, context);
                }
            }
            catch (Exception ex)
            {
                APIUtility.AjaxFail(ex.ToString(), "工单信息有误或支付金额为零", HttpStatusCode.NotAcceptable, context);
            }
        }
        #endregion

        #region 20200102 二维码支付接口


        /// <summary>
        /// 扫码进行支付
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void QRCodePay(SecureWorker user, HttpContext context)
        {
  
            string wxappid = string.Empty;
            string sign = string.Empty;
            
            string workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "无法找到工单信息", HttpStatusCode.NotAcceptable, context);
                return;
            }
            try
            {
               
                // Here PayOrderNum is the work order ID followed by a generated ID, unlike the
                // "WS" prefix used by SYRIZO_QRCodePay.
                string orderCode = workOrderID + ApiUtils.GenerateId(DateTime.Now);
                sms_WorkOrder work = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere(sms_WorkOrder._.WorkOrderID, workOrderID), true);
                string paytypename = string.Empty;
                string paydes = string.Empty;
                string code_url = string.Empty;
                // The work order's PayType value selects a PayType code row. That row's PicUrl
                // becomes the offline code image, its Text the package name and its filtered
                // Description the pay description.
                if (!string.IsNullOrEmpty(work.PayType))
                {
                    var typemodel = new sys_codeService().GetModel(ParamQuery.Instance().AndWhere(sys_code._.value, work.PayType).AndWhere("CodeType", "PayType"));
                    if (typemodel != null && !string.IsNullOrEmpty(typemodel.PicUrl))
                    {
                        code_url = typemodel.PicUrl;
                    }
                    if (typemodel != null)
                    {
                        paytypename = typemodel.Text;
                        paydes = ApiUtils.FilterSpecial( typemodel.Description);
                    }
                }
                sms_Consumer con2 = new sms_ConsumerService().GetModel(ParamQuery.Instance().AndWhere(sms_Consumer._.ConsumerID, work.ConsumerID), true);
                sms_ConsumerAddress con = new sms_ConsumerAddressService().GetModel(ParamQuery.Instance().AndWhere(sms_ConsumerAddress._.ID, work.ConsumerAddressId), true);
                // The prestore map holds the consumer's balance in AmountLess, which is used only
                // for pay type "120" further down.
                sms_ConsumerPrestoreMap pmy = new sms_ConsumerPrestoreMapService().GetModel(ParamQuery.Instance().AndWhere(sms_ConsumerPrestoreMap._.ConsumerID, work.ConsumerID), true);
                int retInt = new sms_WorkOrderService().Update(ParamUpdate.Instance().Column(sms_WorkOrder._.PayOrderNum, orderCode).AndWhere(sms_WorkOrder._.WorkOrderID, workOrderID));
                // The routes are tried in order: offline code image, then the third-party YLPay
                // gateway when ThirdWxPay is set, otherwise the WXAPI native pay package.
                var GlobalSetting = SettingsManager.GetMasterSettings(false);
               
                // The offline route needs OffLinePay to be exactly "true" and a non-empty PicUrl.
                // It answers with status "2" and the configured ImagePath prefixed to the image
                // URL.
                if (!string.IsNullOrEmpty(GlobalSetting.OffLinePay) && GlobalSetting.OffLinePay == "true" && !string.IsNullOrEmpty(code_url))
                {
                    code_url = ZConfig.GetOtherConfigString("ImagePath") + code_url;
                    string result = "{";
                    // Produces for example
                    // {"PayDescription":"d","package":"p","code_url":"<ImagePath>x.png","status":"2","PayMoney":"12.34"}.
                    result += "\"PayDescription\":\"" + paydes + "\",\"package\":\"" + paytypename + "\",\"code_url\":\""+ code_url + "\",\"status\":\"2\",\"PayMoney\":\"" + work.GetUserFee.ToString() + "\"";
                    result += "}";
                    APIUtility.AjaxSuccess(result, "支付验证成功", context);
                    return;
                }
                // The YLPay route mirrors SYRIZO_QRCodePay, but it adds PayDescription and
                // replaces the gateway status with "1" after the success check.
                if (!string.IsNullOrEmpty(GlobalSetting.ThirdWxPay) && GlobalSetting.ThirdWxPay == "true")
                {
                    if (string.IsNullOrEmpty(workOrderID))
                    {
                        APIUtility.AjaxFail("0", "无法找到工单信息", HttpStatusCode.NotAcceptable, context);
                    }
                    try
                    {
                        if (!string.IsNullOrEmpty(work.WorkOrderID) && work.GetUserFee > 0)
                        {
                            string ServicePoint = "up";
                            if (work.ServicePoint == "0401020304")
                            {
                                ServicePoint = "down";
                            }
                            string ip = context.Request.UserHostAddress;
                            if (ip.StartsWith("::"))
                                ip = "127.0.0.1";
                            string des = ApiUtils.FilterSpecial(con2.Name);
                            string out_trade_no = "SYRIZO_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ApiUtils.GetRandom(6);
                            OrderResponse response = YLPay.PlaceOrder(ServicePoint, work.WorkOrderID, out_trade_no, Convert.ToInt32(work.GetUserFee * 100), "(工单支付)" + des + "(" + ApiUtils.FilterSpecial(con.Mobile) + ")", ip, null);
                            if (response.status != "0")
                                throw new Exception(response.message);
                            //微信支付单和业务号关系
                            sms_WXBillNoMapService.GetInstance().InsertWxBillNoMap(out_trade_no, work.WorkOrderID, work.WorkerID);

                            response.PayMoney = work.GetUserFee ;
                            response.PayDescription = paydes;
                            // The gateway uses "0" for success, but the client is sent "1", the
                            // same as the WXAPI route, while "2" marks the offline route.
                            response.status = "1";
                            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(response), "支付验证成功", context);
                        }
                        else
                        {
                            APIUtility.AjaxFail("0", "工单信息有误或支付金额为零", HttpStatusCode.NotAcceptable, context);
                        }
                    }
                    catch (Exception ex)
                    {
                        APIUtility.AjaxFail(ex.ToString(), "工单信息有误或支付金额为零", HttpStatusCode.NotAcceptable, context);
                    }
                }
                else
                {
                    // Pay type "120" charges only what the balance does not cover. A fee of 100
                    // with a balance of 30 charges 70, and a larger balance is rejected. An equal
                    // balance matches neither branch, so the full 100 is charged. Only the
                    // in-memory work object is reduced.
                    if (work.PayType == "120") {
                        if (pmy != null && !string.IsNullOrEmpty(pmy.ConsumerID))
                        {
                            if (pmy.AmountLess.GetValueOrDefault(0) < work.GetUserFee)
                            {
                                work.GetUserFee = work.GetUserFee - pmy.AmountLess.GetValueOrDefault(0);
                            }
                            else if (pmy.AmountLess.GetValueOrDefault(0) > work.GetUserFee)
                            {
                                APIUtility.AjaxFail("0", "该用户余额可以支付工单费用，无需选择余额+现金支付", HttpStatusCode.NotAcceptable, context);
                                return;
                            }
                        }
                    }
                    // The fee check comes after the balance deduction, so the amount sent to WXAPI
                    // is the remainder.
                    if (!string.IsNullOrEmpty(work.WorkOrderID) && work.GetUserFee > 0)
                    {
                        string UserUaddress = context.Request.UserHostAddress;
                        if (UserUaddress.StartsWith("::"))
                            UserUaddress = "127.0.0.1";
                        WXAPI wxapi = WXFactory.GetInstance();
                        string des = ApiUtils.FilterSpecial(con2.Name);
                        string mobile = ApiUtils.FilterSpecial(con2.Mobile);
                        // orderCode, the PayOrderNum just stored, is passed as the order number
                        // along with the fee in hundredths, the client IP, the callback URL and
                        // the "NATIVE" (scan-to-pay) trade type.
                        Hashtable result = wxapi.GetWXPayPackage_General(AppSettingConfigGet.WxSupplyID, AppSettingConfigGet.WxSupplyKey, "(工单支付)" + des + "(" + mobile + ")", orderCode, workOrderID ?? "", Convert.ToInt32(work.GetUserFee * 100), UserUaddress, AppSettingConfigGet.GetCallBackUrl(), "", "NATIVE", "utf-8");
                        string ret = "{";
                        bool first = true;
                        // Every hashtable entry becomes a string-valued property of a flat JSON
                        // object in the table's enumeration order. status "1", PayDescription and
                        // PayMoney are then appended after them.
                        foreach (object key in result.Keys)
                        {
                            if (!first)
                                ret += ",";
                            ret += "\"" + key.ToString() + "\":\"" + result[key].ToString() + "\"";
                            first = false;
                        }
                        ret += ",\"status\":\"1\",\"PayDescription\":\"" + paydes + "\",\"PayMoney\":\"" + work.GetUserFee.ToString() + "\"";
                        ret += "}";

                        APIUtility.AjaxSuccess(ret, "支付验证成功", context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "工单信息有误或支付金额为零", HttpStatusCode.NotAcceptable, context);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception on the non-YLPay paths, including failed lookups, ends here with
                // the exception text as the reply data.
                APIUtility.AjaxFail(ex.ToString(), "支付异常", HttpStatusCode.NotAcceptable, context);
            }

        }
        #endregion

        #region 20181218 判断工单是否已支付完成

        /// <summary>
        /// 检查工单是否支付
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetIsPay(SecureWorker user, HttpContext context)
        {
            
            string wxappid = string.Empty;
            string sign = string.Empty;
            string workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "无法找到工单信息", HttpStatusCode.NotAcceptable, context);
            }
            try
            {


                // The Select limits the query to five columns, so only WorkOrderID, IsPay,
                // PayDate, PayMoeny and PayBillNo are filled and serialized. All other fields keep
                // their defaults.
                sms_WorkOrder work = new sms_WorkOrderService().GetModel(ParamQuery.Instance()
                   .Select(sms_WorkOrder._.WorkOrderID + "," + sms_WorkOrder._.IsPay +","+ sms_WorkOrder._.PayDate + "," + sms_WorkOrder._.PayMoeny + "," + sms_WorkOrder._.PayBillNo).AndWhere(sms_WorkOrder._.WorkOrderID, workOrderID), true);
                // A non-empty WorkOrderID shows the row was found, since it is one of the selected
                // columns.
                if (!string.IsNullOrEmpty(work.WorkOrderID))
                {
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(work), "获取成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "订单信息获取失败", HttpStatusCode.NotAcceptable, context);
                }
            }
            catch (Exception ex)
            {
                APIUtility.AjaxFail(ex.ToString(), "订单信息获取失败", HttpStatusCode.NotAcceptable, context);
            }
        }
        #endregion

        #region 20181216 获取完工支付类型

        public void GetMaterialContractType(SecureWorker user, HttpContext context)
        {

            string workOrderID = context.Request["WorkOrderID"];
            List<object> list = new List<object>();
            // The reply is always this one fixed Merge/Price pair, and the WorkOrderID read above
            // does not affect it.
            list.Add(new
            {
                Merge = "990",
                Price = "803"
            });

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
         
        }

        #endregion

        #region 20181120 完工支付

        public void SubmitOrders(SecureWorker user, HttpContext context)
        {
            psi_salesOrderGoodsService s = new psi_salesOrderGoodsService();
            string workOrderID = context.Request["WorkOrderID"];
            string payBillNo = context.Request["PayBillNo"];

            string payType = context.Request["PayType"];
            string isUse = context.Request["IsUse"];
            decimal storeMoney = CheckDecimal(context.Request["StoreMoney"]);//实收金额

            string worker = new sms_workerService().GetField<string>(ParamQuery.Instance().Select(sms_worker._.OrganizeName).AndWhere(sms_worker._.WorkerCode, user.WorkerCode));

 

            // The third argument is fixed at 0. Only a return of 0 is reported as failure, and any
            // other value, including a negative one, gets the success reply.
            int retInt = s.CreateSalesOrder(workOrderID, user.WorkerCode, 0, payBillNo, payType, storeMoney,isUse);

            if (retInt == 0)
            {
                APIUtility.AjaxFail("0", "工程师信息异常,请确认后再试!", HttpStatusCode.NotAcceptable, context);
            }
            else
            {


                APIUtility.AjaxSuccess("1", "操作成功！", context);
            }
        }

        #endregion

        /// <summary>
        /// Replaces code values on the passed view row with display text and returns the same
        /// instance, so the caller's object is modified in place.
        /// </summary>
        public view_WorkOrder EncodeWorkOrder(view_WorkOrder work)
        {
            // The code-to-text dictionary is loaded once per call and shared by every change
            // lookup below.
            Dictionary<string, string> dic_text = new sys_codeService().GetTextbyCode();

            work.ServiceType = change(work.ServiceType, dic_text);
            work.RepairType = change(work.RepairType, dic_text);
            work.IsInContract = change(work.IsInContract, dic_text);
            work.ExpectTimeSlot = change(work.ExpectTimeSlot, dic_text);
            // Receive and service points go through OrganizeCode rather than the code dictionary.
            work.ReceivePoint = OrganizeCode(work.ReceivePoint);
            work.ServicePoint = OrganizeCode(work.ServicePoint);

            // Each address level is resolved by its own GetZoneText lookup on this one service
            // instance.
            var addresscode = new sys_addressCodeService();

            work.Province = addresscode.GetZoneText(work.Province);
            work.City = addresscode.GetZoneText(work.City);
            work.Town = addresscode.GetZoneText(work.Town);
            work.Zone = addresscode.GetZoneText(work.Zone);
            work.Status = change(work.Status, dic_text);
            work.UsedBrand = change(work.UsedBrand, dic_text);
            work.UsedModel = work.UsedModel;
            work.UsedType = change(work.UsedType, dic_text);
            work.PendingType = change(work.PendingType, dic_text);
            return work;

        }
    }
}
