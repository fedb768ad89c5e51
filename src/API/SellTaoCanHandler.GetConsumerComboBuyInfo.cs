/*
 * Builds the purchase details of a consumer's package for one sales order and returns them as a
 * JSON success response. The order row supplies the DeviceNo and ProductCode that drive the later
 * queries. The device record gives the consumer, address, picture and model. The model then
 * decides which bound security product, if any, is copied onto the product row. Every query result
 * is a dynamic row whose fields are read or overwritten by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using System.Web;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class SellTaoCanHandler : BaseHandler
    {
        #region 获取消费者套餐购买信息
        /// <summary>
        /// 获取消费者套餐购买信息
        /// </summary>
        public void GetConsumerComboBuyInfo(Bralera.Models.SecureWorker user, HttpContext context)
        {
            string saleOrderID = context.Request["SaleOrderID"];
            // A missing or empty SaleOrderID ends the request with a NotAcceptable failure before
            // any query runs.
            if (string.IsNullOrEmpty(saleOrderID)) { APIUtility.AjaxFail("-1", "输入销售编号", System.Net.HttpStatusCode.NotAcceptable, context); return; }
            // The join with the code table on codetype PayType replaces the stored pay type code
            // with its display text.
            var orderObj = new sms_consumerProductService().GetDynamic(ParamQuery.Instance()
                .From(@"sms_consumerProduct A inner join psi_salesOrder B on A.SaleOrderID=B.BillNo inner join sys_code C on B.PayType=C.Value")
              .Select(@"A.ProductCode,A.ProductName,A.DeviceNo,B.BillNo,B.BillDate,B.PayDate,B.PayMoeny,C.Text as PayType,A.Remark")
              .AndWhere("A.SaleOrderID", saleOrderID)
              .AndWhere("C.codetype", "PayType")
              .AndWhere("A.SaleOrderID", saleOrderID)
              , true);
            if (orderObj == null) { APIUtility.AjaxFail("-1", "未找到销售单", System.Net.HttpStatusCode.NotFound, context); return; }
            ParamQuery consumerQuery = ParamQuery.Instance()
    
             .Select(@"A.ProductCode,C.MaterialName,C.Model,A.SerialNum,E.Text as UsedBrand,E.Code as UsedBrandCode,F.DetailAddress,B.Mobile,B.Tel,B.Name,C.Pic")
            .From(@"sms_DeviceRecord A 
left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
left join sms_material C on C.MaterialCode=A.ProductCode
left join sys_code E on E.Code=C.UsedBrand 
left join sms_ConsumerAddress F on F.ID=A.ConsumerAddressId")
            .AndWhere("A.DeviceNo", orderObj.DeviceNo);
            // When no device record matches, consumerObj stays null and modelName stays empty.
            var consumerObj = new sms_DeviceRecordService().GetDynamic(consumerQuery, true);


            string modelName = "";
            if (consumerObj != null)
            {
                // The stored picture path is rebased onto the configured ProductImg prefix:
                // "/Upload/a.jpg" becomes that prefix plus "/a.jpg", and every "/Upload"
                // occurrence is removed.
                if (!string.IsNullOrEmpty(Convert.ToString(consumerObj.Pic)))
                    consumerObj.Pic = ZConfig.GetOtherConfigString("ProductImg") + consumerObj.Pic.Replace("/Upload", "");
                modelName = consumerObj.Model;
            }

            // The security columns are selected as empty placeholders so that the dynamic row
            // already has those fields when the loop below fills them; LimitedTime is turned from
            // days into years.
            var product = new sms_materialService().GetDynamic(ParamQuery.Instance().From(@"sms_material A left join sms_consumerProduct B on B.ProductCode=A.MaterialCode")
                .Select(@"A.MaterialCode,A.MaterialName,A.ServiceTimes,Convert(decimal(18,2),A.LimitedTime/365) LimitedTime,A.SalePrice,A.BindSecuritys,'' SecurityName ,0 SecurityExtendYearName ,'' SecuritySellPrice ")
                .AndWhere("B.ProductCode", orderObj.ProductCode), true);

            // The goods lines are those filed under the product's material code and not marked
            // deleted.
            List<dynamic> goodsList = new sms_productGoodsService().GetDynamicList(ParamQuery.Instance()
                .Select(@"B.MaterialName,A.Num")
                .From(@"sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo")
                .AndWhere("A.BillNo", product.MaterialCode).AndWhere("A.deleted", 0));

            foreach (var good in goodsList)
            {
                // The count is rewritten as text with a unit suffix, so a Num of 3 becomes "3个".
                good.Num = ((int)good.Num).ToString() + "个";
            }

            List<dynamic> relationList = new List<dynamic>();


            string security = product.BindSecuritys;
            if (!string.IsNullOrEmpty(security))
            {
                sms_SecurityProductService sspService = new sms_SecurityProductService();
                sms_SecurityContrastService sscService = new sms_SecurityContrastService();
                // BindSecuritys is a '|'-separated list of security product numbers; empty pieces
                // left by leading, trailing or doubled separators are skipped.
                string[] no = security.Split('|');
                foreach (string one in no)
                {
                    if (one == "") continue;
                    dynamic dd = sspService.GetDynamic(ParamQuery.Instance().Select(@"Name,ExtendYearName,SellPrice")
                        .AndWhere("Number", one), true);
                    var contrastList = sscService.GetDynamicList(ParamQuery.Instance()
           .Select(@"Model")
           .AndWhere("ProductID", one));
                    // A security applies when any contrast row's comma-separated Model list holds
                    // the device model exactly. The break leaves only this inner loop, so a later
                    // matching security overwrites an earlier one. An empty modelName matches only
                    // an empty entry, as in "A,,B".
                    foreach (dynamic dynamic in contrastList)
                    {
                        string model = dynamic.Model;
                        var models = model.Split(',');
                        if (models.Contains(modelName))
                        {
                            product.SecurityName = dd.Name;
                            // ExtendYearName is treated as days and rounded to whole years: 730
                            // gives 2, and 500 gives 1 because 1.37 rounds down.
                            product.SecurityExtendYearName = Math.Round(Convert.ToDecimal(dd.ExtendYearName) / 365);
                            product.SecuritySellPrice = dd.SellPrice;
                            break;
                        }
                    }
                }
            }
            // relationList always holds exactly one entry, which pairs the product with its goods.
            relationList.Add(new
            {
                product = product,
                goods = goodsList
            });
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                orderObj = orderObj,
                consumerObj = consumerObj,
                consumerGoods = relationList
            }), "操作成功！", context);
        }
        #endregion
    }
}
