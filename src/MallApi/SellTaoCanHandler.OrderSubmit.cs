/*
 * Handles repair-order payments and plan purchases for the mall API. Repair orders are read from
 * the sms_WXRepair service by their RepairOrder number: one method reports the amount due and the
 * stored balance, two turn totalPrice into fen and request a payment package that is returned as
 * hand-built JSON with orderNum added, and one marks an order for offline payment. The three
 * Submit methods resolve a consumer from the mobile and address fields, create a sales order for
 * the product code and return the new order id as a JSON string. Each method works only from its
 * own request parameters, with no state shared between calls.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using static Bralera.Utils.APIUtility;

namespace Bralera.Web.WebAPI.MallApi;

public partial class SellTaoCanHandler : MallBaseHandler
{
    public void GetUserPayMoney(HttpContext context)
    {
        var RepairOrder = context.Request["orderNum"];
        var openid = context.Request["openid"];
        // Both values start at zero, so an unknown order or one without a mobile yields result1 0
        // and result2 0.
        decimal TotalPrice = 0, AmountLess = 0;


        var repairUpload = new sms_WXRepairService()
            .GetModel(ParamQuery.Instance().Select()
                .AndWhere("RepairOrder", RepairOrder), true);
        if (repairUpload != null)
            if (!string.IsNullOrEmpty(repairUpload.Mobile))
            {
                // The stored balance is looked up by mobile alone; when nothing is found
                // AmountLess stays 0.
                var moneySorage = new sms_MoneyStorageService().GetAmountLess(repairUpload.Mobile, "");
                if (moneySorage != null)
                    AmountLess = moneySorage.AmountLess;
                // The total is only read inside the mobile check, so an order with a price but no
                // mobile still reports 0.
                TotalPrice = repairUpload.totalPrice.GetValueOrDefault(0);
            }

        var result = new { result1 = TotalPrice, result2 = AmountLess };
        AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
    }


    public void SubmitWXRepairOrder(HttpContext context)
    {
        // Multiplier from yuan to fen, e.g. a totalPrice of 12.5 becomes 1250.
        var App = 100;
        var RepairOrder = context.Request["RepairOrder"];
        var openid = context.Request["openid"];

        var WXAPI = GetWXInstance();
        var REMOTE_ADDR = context.Request.UserHostAddress;
        if (REMOTE_ADDR.StartsWith("::")) REMOTE_ADDR = "127.0.0.1";
        if (string.IsNullOrEmpty(RepairOrder))
        {
            AjaxFail("0", "微信报单编码不能为空！", System.Net.HttpStatusCode.NotAcceptable, context);
            return;
        }

        var repairUpload = new sms_WXRepairService()
            .GetModel(ParamQuery.Instance().Select()
                .AndWhere("RepairOrder", RepairOrder), true);
        if (repairUpload == null)
        {
            AjaxFail("0", "微信报单不存在！", System.Net.HttpStatusCode.NotAcceptable, context);
            return;
        }
        var Amout = 0;
        // A null totalPrice compares as false, so null, zero and negative prices all take the else
        // branch.
        if (repairUpload.totalPrice > 0)
        {
            // Convert.ToInt32 on a decimal rounds to the nearest integer with ties to even, so
            // 12.345 gives 1234.5 and then 1234.
            Amout = Convert.ToInt32(repairUpload.totalPrice * App);
            // The order's Remark is used as the payment subject.
            var hp = WXAPI.GetWXPayPackage(AppSettingConfigGet.WxSupplyID,
                AppSettingConfigGet.WxSupplyKey, repairUpload.Remark, RepairOrder, Amout, REMOTE_ADDR,
                AppSettingConfigGet.GetCallBackUrl(), openid, "utf-8");

            var result = "{";
            // The flag keeps a comma from being written before the first key-value pair.
            var flag = true;
            foreach (var key in hp.Keys)
            {
                if (!flag)
                    result += ",";
                // Every value from the package is written as a quoted string, whatever its type in
                // the table.
                result += "\"" + key + "\":\"" + hp[key] + "\"";
                flag = false;
            }

            // The order number is added after the package fields so the client can tie the payment
            // to its order.
            result = result + ",\"orderNum\":\"" + RepairOrder + "\"";

            result += "}";
            AjaxSuccess(result, "操作成功", context);
        }
        else
        {
            // When there is nothing to pay, success is returned with the body "1" and no payment
            // package.
            AjaxSuccess("1", "操作成功", context);
        }
    }

    public void SubmitTaoCanInfo(HttpContext context)
    {
        var Mobile = context.Request["Mobile"];
        var Name = context.Request["Name"] ?? "";
        var Province = context.Request["Province"] ?? "";
        var City = context.Request["City"] ?? "";
        var Area = context.Request["Area"] ?? "";
        var ReceivingAddress = context.Request["ReceivingAddress"] ?? "";
        var Organize = GetUseNetPort("Organize");
        var OrganizeName = GetUseNetPort("OrganizeName");

        var productCode = context.Request["productCode"];
        var isPointStock = context.Request["isPointStock"] ?? "";
        var OrderPeopleName = context.Request["OrderPeopleName"];
        var TaoBaoTradeNo = context.Request["TaoBaoTradeNo"] ?? "";

        var TuiJianWorkerID = context.Request["TuiJianWorkerID"] ?? "";
        var DeviceID = context.Request["DeviceID"] ?? "0";
        var DeviceNO = context.Request["DeviceNO"] ?? "";
        // The payment type defaults to "119" when absent; the two Micro variants pass a fixed
        // "102" instead.
        var paytype = context.Request["paytype"] ?? "119";

        var openid = context.Request["openid"] ?? "";

        // The organization from GetUseNetPort is replaced only when the openid maps to a consumer
        // with a non-empty ConsumerID.
        if (!string.IsNullOrEmpty(openid))
        {
            var consumer = new sms_ConsumerService().GetModel(
                ParamQuery.Instance().Select().AndWhere("openid", openid), true);
            if (consumer != null)
                if (!string.IsNullOrEmpty(consumer.ConsumerID))
                {
                    Organize = consumer.Organize;
                    OrganizeName = consumer.OrganizeName;
                }
        }

        // The returned id is passed to the order service as the buyer, so the order is tied to the
        // consumer found or created for this mobile.
        string UserIDSer = new sms_ConsumerService().IsExsitMobileAddConsumer(Mobile, Name, Province, City,
            Area, ReceivingAddress, Organize, OrganizeName);
        string OrderCenterID = new psi_salesOrderService().SetShopOrderList(productCode, isPointStock,
            Organize, UserIDSer, paytype,
            OrderPeopleName, TaoBaoTradeNo, TuiJianWorkerID,
            DeviceNO, "");
        // A null or empty order id from the order service is reported as a failure with status
        // 501.
        if (!string.IsNullOrEmpty(OrderCenterID))
        {
            // The id is wrapped in quotes so the response data is a JSON string.
            AjaxSuccess("\"" + OrderCenterID + "\"", "操作成功！", context);
        }
        else
        {
            AjaxFail("0", "该购买套餐失败，请联系管理员!", System.Net.HttpStatusCode.NotImplemented, context);
        }
    }

    public void SubmitMicroTaoCanInfoYouSa(HttpContext context)
    {
        var Mobile = context.Request["Mobile"];
        var Name = context.Request["Name"] ?? "";
        var Province = context.Request["Province"] ?? "";
        var City = context.Request["City"] ?? "";
        var Area = context.Request["Area"] ?? "";
        var ReceivingAddress = context.Request["ReceivingAddress"] ?? "";
        var Organize = GetUseNetPort("Organize");
        var OrganizeName = GetUseNetPort("OrganizeName");

        // Unlike the other Submit methods, a missing productCode is sent as an empty string.
        var productCode = context.Request["productCode"] ?? "";
        var isPointStock = context.Request["isPointStock"] ?? "";
        var OrderPeopleName = context.Request["OrderPeopleName"] ?? "";
        var TaoBaoTradeNo = context.Request["TaoBaoTradeNo"] ?? "";
        var TuiJianWorkerID = context.Request["TuiJianWorkerID"] ?? "";
        var DeviceID = context.Request["DeviceID"] ?? "0";
        var DeviceNO = context.Request["DeviceNO"] ?? "";

        string ConsumerID = new sms_ConsumerService().IsExsitMobileAddConsumer(Mobile, Name,
            Province, City, Area, ReceivingAddress, Organize, OrganizeName);
        // Same flow as SubmitMicroTaoCanInfo, but through the YouSa order method and with no
        // default referrer.
        string OrderCenterID = new psi_salesOrderService().SetYouSaMicroShopOrderList(productCode, isPointStock,
            Organize, ConsumerID, "102", OrderPeopleName, TaoBaoTradeNo, TuiJianWorkerID,
            DeviceID, DeviceNO);

        if (!string.IsNullOrEmpty(OrderCenterID))
        {
            AjaxSuccess("\"" + OrderCenterID + "\"", "操作成功！", context);
        }
        else
        {
            AjaxFail("0", "该购买套餐失败，请联系管理员!", System.Net.HttpStatusCode.NotImplemented, context);
        }
    }

    public void SubmitMicroTaoCanInfo(HttpContext context)
    {
        var Mobile = context.Request["Mobile"];
        var Name = context.Request["Name"] ?? "";
        var Province = context.Request["Province"] ?? "";
        var City = context.Request["City"] ?? "";
        var Area = context.Request["Area"] ?? "";
        var ReceivingAddress = context.Request["ReceivingAddress"] ?? "";
        var Organize = GetUseNetPort("Organize");
        var OrganizeName = GetUseNetPort("OrganizeName");

        var productCode = context.Request["productCode"];
        var isPointStock = context.Request["isPointStock"] ?? "";
        var OrderPeopleName = context.Request["OrderPeopleName"] ?? "";
        var TaoBaoTradeNo = context.Request["TaoBaoTradeNo"] ?? "";
        var TuiJianWorkerID = context.Request["TuiJianWorkerID"] ?? "";
        // A missing or empty referrer falls back to the configured TuiPeople value.
        if (TuiJianWorkerID == "") TuiJianWorkerID = ZConfig.GetConfigString("TuiPeople");
        var DeviceID = context.Request["DeviceID"] ?? "0";
        var DeviceNO = context.Request["DeviceNO"] ?? "";

        string ConsumerID = new sms_ConsumerService().IsExsitMobileAddConsumer(Mobile, Name,
            Province, City, Area, ReceivingAddress, Organize, OrganizeName);
        string OrderCenterID = new psi_salesOrderService().SetMicroShopOrderList(productCode, isPointStock,
            Organize, ConsumerID, "102", OrderPeopleName, TaoBaoTradeNo, TuiJianWorkerID,
            DeviceID, DeviceNO);

        if (!string.IsNullOrEmpty(OrderCenterID))
        {
            AjaxSuccess("\"" + OrderCenterID + "\"", "操作成功！", context);
        }
        else
        {
            AjaxFail("0", "该购买套餐失败，请联系管理员!", System.Net.HttpStatusCode.NotImplemented, context);
        }
    }

    public void PayOfflineWorkSheet(HttpContext context)
    {
        var RepairOrder = context.Request["orderNum"];
        var openid = context.Request["openid"];
        var repairUpload = new sms_WXRepairService()
            .GetModel(ParamQuery.Instance().Select()
                .AndWhere("RepairOrder", RepairOrder), true);
        if (repairUpload == null)
        {
            AjaxFail("0", "微信报单不存在！", System.Net.HttpStatusCode.NotAcceptable, context);
            return;
        }
        // An order already marked as paid is refused with code "1" before any update.
        if (repairUpload.IsPay == true)
        {
            AjaxFail("1", "该报单已经支付，请误重新支付", System.Net.HttpStatusCode.NotImplemented, context);
            return;
        }

        // The order is left with ispay 0 and PayType set to offline payment, so it stays unpaid
        // until the fee is collected on site.
        var res = new sms_WXRepairService().Update(ParamUpdate.Instance().Column("ispay", 0).Column("PayType", "线下支付")
            .AndWhere("RepairOrder", RepairOrder));
        AjaxSuccess(res.ToString() ?? "", "操作成功，师傅将上门服务完成后进行收费！", context);
    }

    public void PayUserWorkSheet(HttpContext context)
    {
        var WXAPP = GetWXAppInstance("");
        var REMOTE_ADDR = context.Request.UserHostAddress;
        if (REMOTE_ADDR.StartsWith("::")) REMOTE_ADDR = "127.0.0.1";
        var RepairOrder = context.Request["orderNum"];
        var openid = context.Request["openid"];

        // A missing order is replaced by an empty model, so it reaches the amount check and fails
        // as a bad amount rather than as not found.
        var repairUpload = new sms_WXRepairService()
            .GetModel(ParamQuery.Instance().Select()
                .AndWhere("RepairOrder", RepairOrder), true) ?? new sms_WXRepair();
        if (repairUpload.IsPay == true)
        {
            AjaxFail("1", "该报单已经支付，请误重新支付", System.Net.HttpStatusCode.NotImplemented, context);
            return;
        }

        var Amout = 0;
        // GetValueOrDefault(0) treats a null price as 0, which is refused below.
        if (repairUpload.totalPrice.GetValueOrDefault(0) > 0)
        {
            Amout = Convert.ToInt32(repairUpload.totalPrice.GetValueOrDefault(0) * 100);
            // A fixed subject text is sent here instead of the order's Remark.
            var hp = WXAPP.GetWXPayPackage(AppSettingConfigGet.WxSupplyID,
                AppSettingConfigGet.WxSupplyKey, "保养滤芯费用支付", RepairOrder, Amout, REMOTE_ADDR,
                AppSettingConfigGet.GetCallBackUrl(), openid, "utf-8");
            var result = "{";
            var flag = true;
            foreach (var key in hp.Keys)
            {
                if (!flag)
                    result += ",";
                result += "\"" + key + "\":\"" + hp[key] + "\"";
                flag = false;
            }

            result = result + ",\"orderNum\":\"" + RepairOrder + "\"";
            result += "}";
            AjaxSuccess(result, "操作成功", context);
        }
        else
        {
            AjaxFail("1", "费用金额有问题", System.Net.HttpStatusCode.NotImplemented, context);
        }
    }
}
