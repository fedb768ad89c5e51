/*
 * Starts payment for orders named by the orderNum request value and writes the outcome back
 * through APIUtility.AjaxSuccess or AjaxFail. The two WeChat handlers ask WXAppAPI.GetWXPayPackage
 * for a payment package for a repair order or a sales order, and return its fields plus the order
 * number as a JSON string. The balance handler settles a repair order through
 * sms_ConsumerPrestoreMapService instead. Both repair-order handlers look up the settings row
 * matching APPID, and refuse orders already marked paid.
 */
using System;
using System.Web;
using System.Net;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.WeChat.MP.app;
using System.Collections;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class SellTaoCanHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// 报单微信支付
        /// </summary>
        /// <param name="context"></param>
        public void PayMicroUserWorkSheet(HttpContext context)
        {

            string appid = context.Request["APPID"];

            string supplyStoreNo = "";
            string supplyOrganizeNo = "";
            // The settings row whose MerchantNo equals APPID supplies the store key passed to
            // GetWXMallAppInstance and the organize number used by the next lookup; without a row
            // both stay empty.
            dynamic setObj1 = new sys_OrganizeAppSettingsService()
                     .GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appid),true);

            if (setObj1 != null)
            {
                supplyStoreNo = setObj1.MerchantSecretKey;
                supplyOrganizeNo = setObj1.Organize;
            }

            // The type "01" row of that organize supplies the merchant ID and key for the payment
            // call; when it is missing the global configured pair is used.
            dynamic setObj2 = new sys_OrganizeAppSettingsService()
                      .GetDynamic(ParamQuery.Instance().AndWhere("Organize", supplyOrganizeNo).AndWhere("type","01"), true);

            string supplyID = "";
            string supplyKey = "";

            if (setObj2 != null)
            {
                supplyID = setObj2.MerchantNo;
                supplyKey = setObj2.MerchantSecretKey;
            }
            else {
                supplyID = AppSettingConfigGet.WxSupplyID;
                supplyKey = AppSettingConfigGet.WxSupplyKey;
            }

            WXAppAPI xapi = null;
            // With no APPID the default mall instance is used, otherwise one built from the APPID
            // and the store key.
            if (string.IsNullOrEmpty(appid))
            {

                xapi = APIUtility.GetWXMallAppInstance();
            }
            else
            {
                xapi = APIUtility.GetWXMallAppInstance(appid , supplyStoreNo);
            }

            string userIP = context.Request.UserHostAddress;
            if (userIP.StartsWith("::")) userIP = "127.0.0.1";

            string flightOrderSN = context.Request["orderNum"];//订单号
            string openid = context.Request["openid"];

            // An unknown order number yields an empty model, so IsPay counts as false and the
            // price as 0, which ends in the failure branch.
            sms_WXRepair model = new sms_WXRepairService().GetModel(
                ParamQuery.Instance().Select("*").AndWhere("RepairOrder", flightOrderSN)) ?? new sms_WXRepair();
            if (model.IsPay.GetValueOrDefault(false))
            {
                APIUtility.AjaxFail("1", "该报单已经支付，请误重新支付", HttpStatusCode.NotImplemented, context);
                return;
            }

            int totalFee = 0;
            if (model.totalPrice.GetValueOrDefault(0) > 0)
            {


                // The stored price is multiplied by 100 into the integer fee, e.g. 12.34 becomes
                // 1234; Convert.ToInt32 rounds rather than truncates.
                totalFee = Convert.ToInt32(model.totalPrice.GetValueOrDefault(0) * 100);

                // ApiUtils.RandomNumber(5) is appended, so the number sent to the payment call and
                // returned as orderNum differs from the stored RepairOrder.
                flightOrderSN += ApiUtils.RandomNumber(5);
                Hashtable returnHash = xapi.GetWXPayPackage(supplyID, supplyKey, "保养滤芯费用支付", flightOrderSN, totalFee, userIP, AppSettingConfigGet.GetCallBackUrl(), openid);

                // Builds a flat JSON object with one quoted string pair per hashtable entry, in
                // enumeration order; f suppresses the comma before the first pair, e.g.
                // {"a":"1","b":"2","orderNum":"…"}.
                string json = "{";
                bool f = true;
                foreach (var item in returnHash.Keys)
                {
                    if (!f) json += ",";
                    json += "\"" + item.ToString() + "\"" + ":" + "\"" + returnHash[item].ToString() + "\"";
                    f = false;
                }
                json += ",\"orderNum\":\"" + flightOrderSN + "\"";
                json += "}";
                APIUtility.AjaxSuccess(json, "操作成功", context);
            }
            else {
                // Reached for a zero, negative or missing price.
                APIUtility.AjaxFail("1", "费用金额有问题", HttpStatusCode.NotImplemented, context);
            }
            
        }
        /// <summary>
        /// 报单客户余额支付
        /// </summary>
        /// <param name="context"></param>
        public void PayLeftMoneyWorkSheet(HttpContext context)
        {
            string flightOrderSN = context.Request["orderNum"];//订单号
            string openid = context.Request["openid"];

            // The paid check runs before any settings lookup, so a paid order fails without
            // touching the balance.
            sms_WXRepair model = new sms_WXRepairService().GetModel(
                ParamQuery.Instance().Select("*").AndWhere("RepairOrder", flightOrderSN)) ?? new sms_WXRepair();
            if (model.IsPay.GetValueOrDefault(false))
            {
                APIUtility.AjaxFail("1", "该报单已经支付，请误重新支付", HttpStatusCode.NotImplemented, context);
                return;
            }

            string appid = context.Request["APPID"];

            string supplyStoreNo = "";
            string supplyOrganizeNo = "";
            // Only the Organize value of this row is used here, as the last argument of the
            // balance update.
            dynamic setObj1 = new sys_OrganizeAppSettingsService()
                     .GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appid), true);

            if (setObj1 != null)
            {
                supplyStoreNo = setObj1.MerchantSecretKey;
                supplyOrganizeNo = setObj1.Organize;
            }


            int result = 0;
            // The update runs only for an order that was found; otherwise result stays 0 and is
            // still reported through AjaxSuccess.
            if (model != null && !string.IsNullOrEmpty(model.RepairOrder))
            {



                // The order's mobile, total price, order number and model go to
                // ConsumerBaoYangMoneyUpdate, and its integer result becomes the response data.
                result = new sms_ConsumerPrestoreMapService()
                    .ConsumerBaoYangMoneyUpdate(null
                    , model.Mobile, "", model.totalPrice.GetValueOrDefault(0), model.RepairOrder, model, supplyOrganizeNo);
            }
            APIUtility.AjaxSuccess(result.ToString(), "操作成功", context);
        }
        /// <summary>
        /// 预约套餐订单微信支付
        /// </summary>
        /// <param name="context"></param>
        public void PayMicroTaoCanInfo(HttpContext context)
        {

            // Always uses the default instance and the global merchant ID and key, with no APPID
            // lookup.
            WXAppAPI xapi = APIUtility.GetWXMallAppInstance();

            string userIP = context.Request.UserHostAddress;
            if (userIP.StartsWith("::")) userIP = "127.0.0.1";

            string flightOrderSN = context.Request["orderNum"];//订单号
            string openid = context.Request["openid"];//微信H5支付

            psi_salesOrder model = new psi_salesOrderService().GetModel(
                ParamQuery.Instance().Select("*")
                .AndWhere("BillNo", flightOrderSN)) ?? new psi_salesOrder();
            // Only GoodName of the first matching goods row is read; it becomes the payment
            // description.
            psi_salesOrderGoods model2 = new psi_salesOrderGoodsService().GetModel(
               ParamQuery.Instance().Select("GoodName")
               .AndWhere("BillNo", flightOrderSN));

            int totalFee = 0;
            // A null PayMoeny compares as false, so missing or unpriced orders go to the failure
            // branch.
            if (model.PayMoeny > 0)
            {


                totalFee = Convert.ToInt32(model.PayMoeny.GetValueOrDefault(0) * 100);

                // Unlike the repair-order handler, the bill number is sent unchanged.
                Hashtable returnHash = xapi.GetWXPayPackage(AppSettingConfigGet.WxSupplyID
                                                            , AppSettingConfigGet.WxSupplyKey
                                                            , model2.GoodName
                                                            , flightOrderSN
                                                            , totalFee
                                                            , userIP
                                                            , AppSettingConfigGet.GetCallBackUrl()
                                                            , openid
                                                            );

                // Same JSON assembly as the repair-order handler, with orderNum equal to the
                // requested bill number.
                string json = "{";
                bool f = true;
                foreach (var item in returnHash.Keys)
                {
                    if (!f) json += ",";
                    json += "\"" + item.ToString() + "\"" + ":" + "\"" + returnHash[item].ToString() + "\"";
                    f = false;
                }
                json += ",\"orderNum\":\"" + flightOrderSN + "\"";
                json += "}";
                APIUtility.AjaxSuccess(json, "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("1", "费用金额有问题", HttpStatusCode.NotImplemented, context);
            }

        }
    }
}
