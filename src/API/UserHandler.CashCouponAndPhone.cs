/*
 * Returns a consumer's usable cash coupons and decrypts a user's phone number. GetClientCashCoupon
 * takes the consumerid from the request, or replaces it with the consumer matched by openid when
 * an APPID is given. It then loads unused, unexpired coupons; on the XHX site it keeps only those
 * whose rules match the work order's repair type and one of its product brands. GetUserPhone
 * decrypts the phone, writes its inputs and result to the error log table, and replies with the
 * number or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class UserHandler : BaseHandler
    {

        public void GetClientCashCoupon(HttpContext context)
        {
            string consumerid = context.Request["consumerid"];
            var currentset = SettingsManager.GetMasterSettings(false);
            var currentsite = currentset.CurrentSite;
            var openid = context.Request["openid"] ?? "";
            var merchantno = context.Request["APPID"] ?? "";
            string organize="";
            if (!string.IsNullOrEmpty(merchantno))
            {
                 var set = new sys_OrganizeAppSettingsService().GetDynamic(Bralera.Core.ParamQuery.Instance().AndWhere("MerchantNo", merchantno));
                 if (set != null) { 
                 organize=set.Organize;
                 }
                 // The openid lookup runs whenever APPID is present, even if no settings row
                 // matched it; without APPID the request's consumerid stands.
                 if (!string.IsNullOrEmpty(openid))
                 {
                     var Consumerset = new sms_ConsumerService().GetDynamic(Bralera.Core.ParamQuery.Instance().AndWhere("OpenID", openid));
                     if (Consumerset != null)
                     {
                         consumerid = Consumerset.ConsumerID;
                     }
                 }
            }
            if (currentsite != "XHX")
            {
                // Only coupons with State 0 whose EndDate is later than now are returned, with
                // EndDate formatted by style 23 as a yyyy-mm-dd string.
                var list = new sms_ClientCashCouponListService().GetDynamicList(Bralera.Core.ParamQuery.Instance()
              .Select("CashCouponName,ConsumerID,State,CONVERT(varchar(100), EndDate, 23) as EndDate,UseToMoney,CashCouponMoney,State,ID")
              .AndWhere("State", "0").AndWhere("consumerid", consumerid).AndWhere("EndDate", "(EndDate>'" + DateTime.Now + "')", Cp.SQL)
              );
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
            }
            else
            {
                // The workorderid value serves both as the work order key and as the billno of its
                // product rows.
                var billno=context.Request["workorderid"];
                var newlist= new List<object>();
                var list = new sms_ClientCashCouponListService().GetDynamicList(Bralera.Core.ParamQuery.Instance()
                                .Select("CouponCode,CashCouponName,ConsumerID,State,CONVERT(varchar(100), EndDate, 23) as EndDate,UseToMoney,CashCouponMoney,State,ID")
                                .AndWhere("State", "0")
                                .AndWhere("consumerid", consumerid)
                                .AndWhere("EndDate", "(EndDate>'" + DateTime.Now + "')", Cp.SQL)
                                );
                var oWorkOrder = new sms_WorkOrderService().GetModel(Bralera.Core.ParamQuery.Instance().Select("servicetype,repairtype").AndWhere("workorderid", billno));
                ///判断配件的品牌权限
                var klist = new sms_WorkOrderProductsService().GetDynamicList(Bralera.Core.ParamQuery.Instance().Select("Brand").AndWhere("billno", billno));
                var bList = klist.Select(o => (string)o.Brand).ToList();
                // With no coupons or no matching work order, the reply is an empty JSON array.
                if (list.Count > 0 && oWorkOrder != null)
                {
                    foreach (var i in list)
                    {
                        string CouponCode = i.CouponCode;
                        // A coupon's CouponCode is looked up as a rule number, and a repair-type
                        // map row must exist for the work order's RepairType.
                        var weixinset1 = new Sms_CashCouponRepairTypeMapService().GetDynamic(Bralera.Core.ParamQuery.Instance().Select("*").AndWhere("RuleNo", CouponCode).AndWhere("RepairType", oWorkOrder.RepairType));
                        var brandMaps = new Sms_CashCouponBrandMapService().GetDynamicList(Bralera.Core.ParamQuery.Instance().Select("Brand").AndWhere("RuleNo", CouponCode));
                        // Brands compare case-insensitively, so a product brand "ABC" matches a
                        // rule brand "abc"; a coupon with no brand rows, or a work order with no
                        // products, never matches.
                        bool brandMatched = brandMaps.Any(o => bList.Contains((string)o.Brand, StringComparer.OrdinalIgnoreCase));
                        if ((weixinset1 != null) && brandMatched)
                        {
                            newlist.Add(i);
                        }

                    }
                }
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(newlist), "操作成功！", context);
            }

        }
        public void GetUserPhone(HttpContext context)
        {
            string session_key = context.Request["session_key"] ?? "";
            string encryptedData = context.Request["encryptedData"] ?? "";
            string iv = context.Request["iv"] ?? "";
            var model = ApiUtils.GetUserPhone(session_key, encryptedData, iv);
            // The log entry holds the encrypted payload, the iv and the serialized result, with
            // session_key shown only as asterisks.
            string zz = "session_key:***" + "encryptedData:" + encryptedData + "iv:" + iv + "model:" + JsonAllStringConvert.SerializeObject(model);
            new app_error_logService().Insert(ParamInsert.Instance()
                .Column("errortime", DateTime.Now)
                .Column("errormessage", zz)
            );
            string phone = "";
            // If reading phoneNumber throws, for instance when model is null, the reply carries an
            // empty phone string.
            try
            {

                phone = model.phoneNumber;
            }
            catch (Exception)
            {

                phone = "";
            }
            APIUtility.AjaxSuccessMsg(phone, "操作成功", context);
        }
    }
}
