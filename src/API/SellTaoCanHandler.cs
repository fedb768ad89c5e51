/*
 * Routes authenticated GET and POST requests to handler methods chosen by the apiKey string,
 * answering unknown keys with a 501 failure. The two query methods here share one pattern: build a
 * ParamQuery of joins and filters from request values, run it through a service to get dynamic
 * rows, serialize them with JsonAllStringConvert and send them back through
 * APIUtility.AjaxSuccess. Sale order lookup returns one order joined to its payment-type label.
 * The consumer combo list returns products the current worker is recorded against, with image
 * paths turned into full URLs.
 */
#region
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
#endregion





namespace Bralera.Web.WebAPI.API
{
    public partial class SellTaoCanHandler :BaseHandler
    {
       
        #region GET
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            // The apiKey is matched exactly and case-sensitively. Any value not listed, including
            // null, falls through to the 501 failure.
            switch (apiKey){
                case "GetTaoCanList":
                    this.GetCaoTanList(user, context);
                    break;
                case "GetConsumerStorageLog":
                    this.GetConsumerStorageLog(user, context);
                    break;
                case "GetTaoCanTypeList":
                    this.GetTaoCanTypeList(user, context);
                    break;
                case "GetConsumerStorageLogList":
                    this.GetConsumerStorageLogList(user, context);
                    break;
                case "SubmitConsumerStorageLog":
                    this.SubmitConsumerStorageLog(user, context);
                    break;
                case "SubmitTaoCanInfo":
                    this.SubmitTaoCanInfo(user, context);
                    break;
                case "SubmitMicroConsumerStorageLog":
                    this.SubmitMicroConsumerStorageLog(user, context);
                    break;
                case "PayMicroConsumerStorageLog":
                    this.PayMicroConsumerStorageLog(user, context);
                    break;
                case "SubmitMicroTaoCanInfo":
                    this.SubmitMicroTaoCanInfo(user, context);
                    break;
                case "PayMicroTaoCanInfo":
                    this.PayMicroTaoCanInfo(user, context);
                    break;
                case "GetHistoryCostList":
                    this.GetHistoryCostList(user, context);
                    break;
                case "GetComboList":
                    this.GetComboList(user, context);
                    break;
                case "GetDealContent":
                    this.GetDealContent(user, context);
                    break;
                case "SubmitWXRepairOrder":
                    this.SubmitWXRepairOrder(user, context);
                    break;
                case "PayUserWorkSheet":
                    this.PayUserWorkSheet(user, context);
                    break;
                case "PayOfflineWorkSheet":
                    this.PayOfflineWorkSheet(user, context);
                    break;
                case "PayLeftMoneyWorkSheet":
                    this.PayLeftMoneyWorkSheet(user, context);
                    break;
                case "GetUserPayMoney":
                    this.GetUserPayMoney(user, context);
                    break;
                case "GetConsumerComboList":
                    this.GetConsumerComboList(user, context);
                    break;
                case "GetConsumerDeviceList":
                    this.GetConsumerDeviceList(user, context);
                    break;
               case "GetConsumerList":
                    this.GetConsumerList(user, context);
                    break;
                case "GetMoneyStorageList":
                    this.GetMoneyStorageList(context);
                    break;
                case "GetConsumerDeviceComboList":
                    GetConsumerDeviceComboList(user, context);
                    break;
                case "GetConsumerComboBuyInfo":
                    GetConsumerComboBuyInfo(user, context);
                    break;
                case "GetSaleOrderInfo":
                    GetSaleOrderInfo(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        #endregion

        #region POST

        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            // POST accepts only three keys. SubmitMicroTaoCanInfo appears under both verbs, so it
            // runs the same method whether called by GET or POST.
            switch (apiKey){
                case "SubmitStorage":
                    this.SubmitStorage(user, context);
                    break;
                case "DeleteStorage":
                    this.DeleteStorage(user, context);
                    break;

                case "SubmitMicroTaoCanInfo":
                    this.SubmitMicroTaoCanInfo(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        #endregion


        public void GetSaleOrderInfo(SecureWorker user, HttpContext context)
        {


            // The order is looked up by its BillNo column, read from the request's OrderNum value.
            string BillNo = context.Request["OrderNum"];

            // The inner join with sys_code keeps an order only when a PayType code row matches its
            // PayType value. An order with an unmatched pay type yields no row, even though its
            // BillNo exists.
            var obj = new psi_salesOrderService().GetDynamic(ParamQuery.Instance()
                .From("psi_salesOrder A inner join sys_code C on A.PayType=C.Value")
                .Select("A.*,C.Text as PayTypeName")
                .AndWhere("C.codetype", "PayType").AndWhere("A.BillNo", BillNo)
                , true);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(obj), "操作成功！", context);
        }

        /// <summary>
        /// 师傅端获取用户的套餐列表（师傅端
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetConsumerComboList(SecureWorker user, HttpContext context)
        {
            var keyWords = context.Request["KeyWords"]; //名称/手机号
            string workerCode = context.Request["workercode"];
            // Products are limited to rows whose TuiPeople equals the signed-in worker's code. The
            // left joins keep a product even when its consumer, device record, address or material
            // row is absent; those columns then come back empty. Material is joined twice: C gives
            // name, model and brand, and G gives LimitedTime and the UsedType code behind
            // Specifications.
            var query = ParamQuery.Instance().Select(
                  @"A.SaleOrderID,A.DeviceNo,A.EndDate,A.SerialNum,G.LimitedTime,C.MaterialName,C.Model,D.SerialNum as SerialNum2,E.Text as UsedBrand,E.Code as UsedBrandCode,F.DetailAddress,B.Mobile,B.Tel,B.Name,I.text as Specifications,C.Pic")
                .From(@"sms_consumerProduct A left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
left join sms_DeviceRecord D on D.DeviceNo=A.DeviceNo
left join sms_material C on C.MaterialCode=A.ProductCode
left join sys_code E on E.Code=C.UsedBrand 
left join sys_code H on H.Code=C.UsedType 
left join sms_ConsumerAddress F on F.ID=D.ConsumerAddressId
left join sms_material G on G.MaterialCode=A.ProductCode left join sys_code I on G.UsedType=I.Code").AndWhere("TuiPeople",user.WorkerCode);
   
            if (!string.IsNullOrEmpty(keyWords))
            {
              
 // The keyword must equal one of six consumer columns exactly, so there is no partial or prefix
 // match. For example, "138" finds nothing unless some mobile, tel, phone, spare mobile, name or
 // ID is exactly "138". The keyword goes into a formatted SQL string, and each single quote is
 // doubled first, so O'Neil becomes O''Neil inside the quoted literal.
 query.AndWhere("",  String.Format("(B.Mobile = '{0}' or B.Tel = '{0}' or B.Phone='{0}' or B.SpareMobile='{0}' or B.Name = '{0}' or B.ConsumerID='{0}')", keyWords.Replace("'", "''")), Cp.SQL);
            }
            string UsedBrand = context.Request["Brand"];
            // Brand and UsedType are compared with the material's stored codes. An empty or
            // missing value adds no filter.
            if (!string.IsNullOrEmpty(UsedBrand))
                query.AndWhere("C.UsedBrand", UsedBrand);
            string UsedType = context.Request["UsedType"];
            if (!string.IsNullOrEmpty(UsedType))
                query.AndWhere("C.UsedType", UsedType);

            var comboList = new sms_consumerProductService().GetDynamicList(query);

            // The ProductImg setting is the base prefixed to each relative picture path below.
            string implUrl = ZConfig.GetOtherConfigString("ProductImg");
            List<object> orderList = new List<object>();

            // Each dynamic row is changed in place and then copied into a plain object list for
            // serialization.
            foreach (dynamic item in comboList)
            {
                string picimg = item.Pic;
                if (!string.IsNullOrEmpty(picimg))
                {
                    item.Pic = implUrl + picimg.Replace("/Upload", "");

                }
                orderList.Add(item);
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(orderList), "操作成功！", context);
        }
    }
}
