/*
 * Serves three agent endpoints: building a WeChat Pay package for a retail sales order, paging
 * materials available through the caller's parent distributor warehouse, and loading a material
 * together with its filter brand and model list. Each method reads request values, queries
 * services built fresh per call, and writes its answer through APIUtility.AjaxSuccess or AjaxFail.
 * The payment method first resolves the app credentials, then the merchant account of the same
 * organisation, and only then reads the order and its amount.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {

        #region API_WDHZJXSZC01_PayWeChatPayInfoYouSa(获取会员支付信息)       
        /// <summary>
        /// 配套订单微信支付信息--需要商户分账
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void PayMicroTaoCanInfoYouSa(SecureWorker user, HttpContext context)
        {
            #region 获取微信分账相关信息            
            // The APPID value is matched against MerchantNo in the organisation app settings; a
            // match supplies the app secret and the organisation used for the merchant lookup
            // below.
            string appId = context.Request["APPID"];
            string appSecret = "";
            string Organize = "";
            dynamic info = new sys_OrganizeAppSettingsService().GetDynamic(
                ParamQuery.Instance().AndWhere("MerchantNo", appId), true);
            if (info != null)
            {
                appSecret = info.MerchantSecretKey;
                Organize = info.Organize;
            }
            // With no matching row, or a row without a secret, the configured agent app id and
            // secret replace both values.
            if (string.IsNullOrEmpty(appSecret))
            {
                appId = Bralera.Utils.AppSettingConfigGet.WxAgentAppId;
                appSecret = Bralera.Utils.AppSettingConfigGet.WxAgentAppSecret;
            }

            var client = APIUtility.GetAgentAppInstance(appId, appSecret);

            string mchId = "";
            string key = "";
            // A row of Type "01" for the same organisation gives the merchant number and key; when
            // none is found, the configured supply merchant is used.
            dynamic infoSupply = new sys_OrganizeAppSettingsService().GetDynamic(
                ParamQuery.Instance().AndWhere("Organize", Organize).AndWhere("Type", "01"), true);
            if (infoSupply != null)
            {
                mchId = infoSupply.MerchantNo;
                key = infoSupply.MerchantSecretKey;
            }
            else
            {
                mchId = AppSettingConfigGet.WxSupplyID;
                key = AppSettingConfigGet.WxSupplyKey;
            }
            #endregion

            string ip = context.Request.UserHostAddress;
            if (ip.StartsWith("::")) ip = "127.0.0.1";
            // The body must be JSON carrying both "orderNum" and "openid"; the order number also
            // serves as the BillNo for every lookup below.
            string result = this.getJson(context);

            #region 获取商户支付信息            
            JObject json = (JObject)JsonConvert.DeserializeObject(result);

            string orderid = json["orderNum"].ToString();

            string openId = json["openid"].ToString();//获取带调取支付openid

            var bill = new psi_retailsalesService().GetModel(
                ParamQuery.Instance()
                .Select("*")
                .AndWhere("BillNo", orderid), true);

            string title = "";

            // The order title is the material name of the order's goods row; it stays empty when
            // that row or its GoodNo is empty.
            var salesGoodsMaterial = new psi_retailsalesGoodsService().GetModel(
                ParamQuery.Instance().Select("GoodNo").AndWhere("BillNo", orderid), true);
            if (salesGoodsMaterial != null && !string.IsNullOrEmpty(salesGoodsMaterial.GoodNo))
            {
                var materialModel = new sms_materialService().GetModel(
                    ParamQuery.Instance().Select("MaterialName").AndWhere("MaterialCode", salesGoodsMaterial.GoodNo), true);
                title = materialModel.MaterialName ?? "";
            }

            // A package is built only for a positive PayMoeny; a missing or zero amount ends with
            // failure code "1".
            int toPay = 0;
            if (bill.PayMoeny != null && bill.PayMoeny > System.Convert.ToDecimal(0))
            {
                // Yuan are converted to fen, the unit WeChat Pay expects: 12.34 becomes 1234.
                toPay = Convert.ToInt32(bill.PayMoeny.GetValueOrDefault() * 100);//微信支付时候的金额单位：分,转化
                Hashtable info1 = client.GetWXPayPackage(mchId, key, title, orderid, toPay, ip,
                    AppSettingConfigGet.GetCallBackUrl(), openId, "utf-8");
                // Each key and value of the returned package is written as a quoted string into a
                // JSON object, and the order number is appended, so the client gets the signing
                // fields plus "orderNum".
                string pack = "{";
                bool firstProp = true;
                foreach (var jo in info1.Keys)
                {
                    if (!firstProp) pack += ",";
                    pack += "\"" + jo.ToString() + "\":\"" + info1[jo].ToString() + "\"";
                    firstProp = false;
                }
                pack += ",\"orderNum\":\"" + orderid + "\"";
                pack += "}";
                Bralera.Utils.APIUtility.AjaxSuccess(pack, "操作成功", context);
            }
            else
            {
                Bralera.Utils.APIUtility.AjaxFail("1", "费用金额有问题", System.Net.HttpStatusCode.NotImplemented, context);
            }
            #endregion
        }
        #endregion

        #region API_WDHZJXSZC01_GetAllMaterialList(获取某个配件的全部供应商)
        /// <summary>
        /// 获取某个配件的全部供应商
        /// </summary>
        /// <returns></returns>
        public void GetAllMaterialList(SecureWorker user, HttpContext context)
        {
            // The caller is resolved to an enabled user row by worker code, giving the
            // organisation code used in the warehouse join.
            var memberUser = new sys_userService().GetModel(
                ParamQuery.Instance()
                .Select("*")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);

            // The join walks from the organisation to its mapped warehouse (A) and then to that
            // warehouse's parent (C); the empty fallback object makes a missing parent show up as
            // an empty WarehouseCode.
            var org = new sys_warehouseService().GetModel(
                ParamQuery.Instance()
                .Select("C.*")
                .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode\r\n" +
                "inner join sys_warehouse C on C.WarehouseCode=A.ParentCode ")
                .AndWhere("B.OrganizeCode", memberUser.OrganizeCode), true) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(org.WarehouseCode))
            {
                Bralera.Utils.APIUtility.AjaxFail("0", "上级经销商仓库不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string KeyWords = context.Request["WorkOrderID"];
            string Type = context.Request["Type"];
            string Code = context.Request["Code"];
            string searchWord = context.Request["KeyWords"];
            int pageSize = 20, pageNum = 1, totalCount = 0;
            // CheckNum returning 0 keeps the defaults, so a missing or zero value gives page size
            // 20 and page 1.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

            // Without a Type, "619" is used as the material type.
            if (string.IsNullOrEmpty(Type))
                Type = "619";

            // totalCount is filled through ref, but only the list is serialised into the response.
            var info = new sms_materialService().GetAllMaterialForIndexListByWarehouse
                (Type, memberUser, org, Code, searchWord, pageSize, pageNum, ref totalCount);

            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(info), "操作成功！", context);

        }
        #endregion

        #region API_WBXYGZD03_GetMaterialAndFilterListByMaterialCode(根据配件编码获取该物料和它的滤清器品牌及型号列表)

        /// <summary>
        /// Passes the caller, MaterialCode and EquipmentType to the material service and returns
        /// its result serialised as JSON, with no checks on the inputs.
        /// </summary>
        public void GetProductAndFilterListByMaterialCode(SecureWorker user, HttpContext context)
        {

            string code = context.Request["MaterialCode"];
            string equipmentType = context.Request["EquipmentType"];

            var data = new sms_materialService().GetProductAndFilterListByMaterialCode(user, code, equipmentType);

            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(data), "操作成功！", context);
        }

        #endregion
    }
}
