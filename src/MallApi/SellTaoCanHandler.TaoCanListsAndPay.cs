/*
 * Serves three mall endpoints for packages: a WeChat payment request for an existing order, a list
 * of selectable package types, and a list of packages. The payment handler finds a settings row
 * whose MerchantNo equals the request's APPID and takes its secret and organization. It then loads
 * that organization's Type "01" merchant credentials and the order's amount and item name, and
 * asks the service for a pay package. The list handlers read codes or packages and return them
 * serialized through APIUtility.AjaxSuccess.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 套餐销售相关接口
    /// </summary>
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        /// <summary>
        /// 套餐微信支付
        /// </summary>
        /// <param name="context"></param>
        public void PayMicroTaoCanInfoYouSa(HttpContext context)
        {
            // APPID is matched against the MerchantNo column, not an app id column, to find the
            // settings row whose secret and Organize drive the rest of the method.
            var appid = context.Request["APPID"];
            string appsecret = "";
            string o = "";
            // appsecrt查询
            dynamic appKeys = new sys_OrganizeAppSettingsService().GetDynamic(Bralera.Core.ParamQuery.Instance().AndWhere("MerchantNo", appid), true);
            if (appKeys != null)
            {
                appsecret = appKeys.MerchantSecretKey;
                o = appKeys.Organize;
            }
            // A missing settings row and an empty secret both end here, because appsecret keeps
            // its empty default when appKeys is null.
            if (string.IsNullOrEmpty(appsecret))
            {
                APIUtility.AjaxFail("0", "appsecret未设置", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            else
            {
                // The service built from appid and appsecret is used only for the GetWXPayPackage
                // call below.
                var service = APIUtility.GetIOTAppInstance(appid, appsecret);
                string merchantNo = "";
                string merchantSecretKey = "";
                // 根据机构号查询商户号和密钥
                dynamic organizeAppSettings = new sys_OrganizeAppSettingsService().GetDynamic(Bralera.Core.ParamQuery.Instance().AndWhere("Organize", o).AndWhere("Type", "01"), true);
                // This second settings row, chosen by organization and Type "01", supplies the
                // merchant number and key sent with the pay request; if no row exists the request
                // fails.
                if (organizeAppSettings != null)
                {
                    merchantNo = organizeAppSettings.MerchantNo;
                    merchantSecretKey = organizeAppSettings.MerchantSecretKey;
                }
                else
                {
                    APIUtility.AjaxFail("0", "商户号未设置", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                string spbill_create_ip = context.Request.UserHostAddress;
                // An IPv6 address such as "::1" is replaced with the IPv4 loopback before it is
                // sent as the client IP.
                if (spbill_create_ip.StartsWith("::"))
                    spbill_create_ip = "127.0.0.1";
                var billno = context.Request["orderNum"];
                var openId = context.Request["openid"];
                // When no sale matches the bill number, an empty model is used, so its amount is
                // not positive and the failure branch below answers.
                Bralera.Models.psi_retailsales retailsales = new psi_retailsalesService().GetModel(ParamQuery.Instance().Select("*").AndWhere("BillNo", billno), true) ?? new Bralera.Models.psi_retailsales();
                string subject = "";
                Bralera.Models.psi_retailsalesGoods goods = new psi_retailsalesGoodsService().GetModel(ParamQuery.Instance().Select("GoodNo").AndWhere("BillNo", billno), true);
                // The subject is the material name of a single goods row of the order, or empty
                // when no goods row or GoodNo is found.
                if (goods != null && !string.IsNullOrEmpty(goods.GoodNo))
                {
                    var materials = new Bralera.Web.Areas.Sms.Models.sms_materialService().GetModel(ParamQuery.Instance().Select("MaterialName").AndWhere("MaterialCode", goods.GoodNo), true);
                    subject = materials.MaterialName == null ? "" : materials.MaterialName;
                }
                int amount = 0;
                if (retailsales.PayMoeny > 0)
                {
                    // The amount is converted to hundredths, for example 12.34 becomes 1234;
                    // Convert.ToInt32 rounds any remaining fraction to the nearest whole number.
                    amount = Convert.ToInt32(retailsales.PayMoeny.GetValueOrDefault() * 100);
                    Hashtable ht = service.GetWXPayPackage(merchantNo, merchantSecretKey, subject, billno, amount, spbill_create_ip, AppSettingConfigGet.GetCallBackUrl(), openId, "utf-8");
                    string result = "{";
                    bool isFirst = true;
                    // Each Hashtable entry becomes a JSON-escaped string pair, in the table's
                    // enumeration order, which is not fixed.
                    foreach (object key in ht.Keys)
                    {
                        if (!isFirst) result = result + ",";
                        result = result + JsonConvert.ToString(key.ToString()) + ":" + JsonConvert.ToString(ht[key].ToString());
                        isFirst = false;
                    }
                    // orderNum is added so the caller can match the package to its order; a null
                    // bill number is written as an empty string.
                    result = result + ",\"orderNum\":" + JsonConvert.ToString(billno ?? "");
                    result = result + "}";
                    APIUtility.AjaxSuccess(result, "操作成功", context);
                }
                else
                {
                    // The request fails here when the order amount is zero, negative or missing.
                    APIUtility.AjaxFail("1", "费用金额有问题", System.Net.HttpStatusCode.NotImplemented, context);
                    return;
                }
            }
        }

        /// <summary>
        /// 获取可选择套餐类型
        /// </summary>
        /// <param name="context"></param>
        public void GetTaoCanTypeList(HttpContext context)
        {
            // Returns the value/text pairs whose parent code is "732".
            var result = new Bralera.Models.sys_codeService().GetValueTextListByParentCodeNoNull("732");
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(result), "操作成功！", context);
        }

        /// <summary>
        /// 获取套餐列表
        /// </summary>
        /// <param name="context"></param>
        public void GetCaoTanList(HttpContext context)
        {
            var brand = context.Request["brand"];
            var usedtype = context.Request["usedtype"];
            var productCode = context.Request["ProductCode"];
            var buyMobile = context.Request["Mobile"];
            var APPID = context.Request["APPID"];
            string Organize = "";
            // appsecrt查询
            dynamic appKeys = new sys_OrganizeAppSettingsService().GetDynamic(Bralera.Core.ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);
            // If no settings row matches APPID, Organize stays empty and the package list is still
            // queried with it.
            if (appKeys != null)
            {
                Organize = appKeys.Organize;
            }
            // The request values go through unchanged and may be null when a parameter is absent.
            var result = new Bralera.Web.Areas.Sms.Models.sms_materialService().GetPackageList(brand, usedtype, productCode, buyMobile ,Organize);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(result), "操作成功！", context);
        }
    }
}
