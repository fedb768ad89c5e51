/*
 * Returns the sellable package products for a device or a product code as a JSON success response.
 * When a device number is given, it first loads that device's record and owner details. It then
 * takes package bill numbers from the package-goods table and uses them to select active
 * materials. Each material gets its component goods list and, where a bound security product
 * covers the requested model, that security's name, period and price. The device details and the
 * per-product list are serialized together into one response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 销售套餐
    /// </summary>
    public partial class SellTaoCanHandler : BaseHandler
    {
        /// <summary>
        /// 获取设备套餐列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetConsumerDeviceComboList(SecureWorker user, HttpContext context)
        {
            //查询条件,型号，品牌
            var ProductCode = context.Request["ProductCode"] ?? "";//主产品，使用BillNo查询，供货商
            var Brand = context.Request["Brand"] ?? "";//品牌
            var DeviceNo = context.Request["DeviceNo"] ?? ""; //设备编号
            var model = context.Request["model"] ?? ""; //型号
            // Stays null when no DeviceNo is sent, so the response then carries a null deviceInfo.
            dynamic deviceInfo=null;
            if (DeviceNo != "")
            {
                // Joins the device record to its consumer, material, brand code text and address,
                // so one row supplies all device display fields.
                ParamQuery deviceQuery= ParamQuery.Instance().Select("C.MaterialName,C.Model,A.SerialNum,E.Text as UsedBrand,E.Code as UsedBrandCode,F.DetailAddress,B.Mobile,B.Tel,B.Name,C.Pic")
                    .From(@"sms_DeviceRecord A 
left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
left join sms_material C on C.MaterialCode=A.ProductCode
left join sys_code E on E.Code=C.UsedBrand 
left join sms_ConsumerAddress F on F.ID=A.ConsumerAddressId")
                    .AndWhere("A.ProductCode", ProductCode)
                    .AndWhere("A.DeviceNo", DeviceNo);
                deviceInfo= new sms_DeviceRecordService().GetDynamic(deviceQuery);
                if (deviceInfo != null && !string.IsNullOrEmpty(Convert.ToString(deviceInfo.Pic)))
                {
                    // Rewrites the stored picture path against the configured image base, for
                    // example "/Upload/img/a.jpg" becomes the ProductImg setting followed by
                    // "/img/a.jpg"; Replace removes every "/Upload" occurrence.
                    deviceInfo.Pic = ZConfig.GetOtherConfigString("ProductImg") + deviceInfo.Pic.Replace("/Upload","");
                }
            }
            //先根据主要产品代码，查询套餐国家编码
            ParamQuery query = ParamQuery.Instance();
            // Without a ProductCode this matches bill numbers for all products of this
            // EquipmentType.
            query.Select("BillNo").AndWhere("EquipmentType", (int)EquipmentType.整机);
            if (ProductCode != "")
            {
                query.AndWhere("GoodNo", ProductCode);
            }
            List<dynamic> taocanList = new sms_PackageGoodsService().GetDynamicList(query);
            // The early return happens only with a DeviceNo; without one, an empty list flows on
            // and reaches the unfiltered material query below.
            if (taocanList.Count == 0)
            {
                //套餐都没有一个，直接返回
                if (DeviceNo != "")
                {
                    var infoEmp = new
                    {
                        deviceInfo = deviceInfo,
                        data = new List<dynamic>()
                    };
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(infoEmp), "操作成功！", context);
                    return;
                }
            }
            ParamQuery productQuery = ParamQuery.Instance();
            //根据套餐编码，查询套餐产品列表
            if (DeviceNo != "")
            {
                // Quotes and joins bill numbers for the IN filter, for example A1 and B2 give
                // "'A1','B2'"; the early return above means this list is not empty here.
                string wxString= string.Join(",", taocanList.Select(x => "'" + x.BillNo + "'"));
                // The empty SecurityName, SecurityExtendYearName and SecuritySellPrice columns are
                // placeholders that the security loop below overwrites on matching rows.
                productQuery = ParamQuery.Instance()
                      .Select("MaterialCode,MaterialName,ServiceTimes,Convert(decimal(18,2),LimitedTime/365) LimitedTime,SalePrice,BindSecuritys,'' SecurityName ,0 SecurityExtendYearName ,'' SecuritySellPrice ")
                      .AndWhere("EquipmentType", 732)
                    .AndWhere("Deleted", 0)
                    .AndWhere("IsEnable", 1)
                    .AndWhere("MaterialCode", wxString, Cp.In);
            }
            else
            {
                string wxString = string.Join(",", taocanList.Select(x => "'" + x.BillNo + "'"));
                if (!string.IsNullOrEmpty(wxString)) 
                {
                    productQuery = ParamQuery.Instance()
                      .Select("MaterialCode,MaterialName,ServiceTimes,Convert(decimal(18,2),LimitedTime/365) LimitedTime,SalePrice,BindSecuritys,'' SecurityName ,0 SecurityExtendYearName ,'' SecuritySellPrice ")
                      .AndWhere("EquipmentType", 732)
                     .AndWhere("Deleted", 0)
                    .AndWhere("IsEnable", 1)
                      .AndWhere("MaterialCode", wxString ,Cp.In);
                }
                else
                {
                    // Reached only when no package bill numbers were found, so every enabled,
                    // undeleted material of type 732 is returned.
                    productQuery = ParamQuery.Instance()
                      .Select("MaterialCode,MaterialName,ServiceTimes,Convert(decimal(18,2),LimitedTime/365) LimitedTime,SalePrice,BindSecuritys,'' SecurityName ,0 SecurityExtendYearName ,'' SecuritySellPrice ")
                      .AndWhere("EquipmentType", 732)
                      .AndWhere("Deleted", 0)
                    .AndWhere("IsEnable", 1);
                }
            }
            // The brand filter applies to whichever of the three material queries was built.
            if (Brand != "")
            {
                productQuery.AndWhere("UsedBrand", Brand);
            }
            List<dynamic> productList = new sms_materialService().GetDynamicList(productQuery);
            var dataList = new List<dynamic>();//产品列表
            sms_productGoodsService productGoodsService = new sms_productGoodsService();
            //查询套餐里面的数量
            foreach (var product in productList)
            {
                // Issues one query per product, selecting the undeleted component goods whose
                // BillNo equals the product's MaterialCode.
                List<dynamic> productGoodsList = productGoodsService.GetDynamicList(ParamQuery.Instance().Select("B.MaterialName,A.Num").From("sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo").AndWhere("A.BillNo", product.MaterialCode).AndWhere("A.deleted", 0));
                foreach (var goodItem in productGoodsList)
                {
                    // Replaces the numeric quantity with display text, for example 3 becomes "3个";
                    // the int cast drops any fraction.
                    goodItem.Num = ((int)goodItem.Num).ToString() + "个";
                }
                ///查询每个绑定的套卡服务
                var securityIds = Convert.ToString(product.BindSecuritys);
                if (!string.IsNullOrEmpty(securityIds)) 
                {
                    sms_SecurityProductService Securitypro = new sms_SecurityProductService();
                    sms_SecurityContrastService Securitymaters = new sms_SecurityContrastService();
                    string[] spes= securityIds.Split('|');
                    foreach (var secId in spes)
                    {
                        if (secId == "")
                        {
                            continue;
                        }
                        dynamic secObj= Securitypro.GetDynamic(ParamQuery.Instance().Select("Name,ExtendYearName,SellPrice").AndWhere("Number", secId));
                        List<dynamic> SecurityList = Securitymaters.GetDynamicList(ParamQuery.Instance().Select("Model").AndWhere("ProductID", secId));
                        foreach (var item in SecurityList)
                        {
                            string[] models= Convert.ToString(item.Model).Split(',');
                            // This is an exact match against the request's model among the
                            // comma-separated entries, so "X1,X2" matches model "X2" but " X2"
                            // would not.
                            if (models.Contains(model))
                            {
                                // The break only leaves the model loop, so when several bound
                                // securities match, the last one processed supplies the final
                                // values.
                                product.SecurityName = secObj.Name;
                                // Divides ExtendYearName by 365 and rounds, for example 730 gives
                                // 2.
                                product.SecurityExtendYearName = Math.Round(Convert.ToDecimal(secObj.ExtendYearName) / 365);
                                product.SecuritySellPrice = secObj.SellPrice;
                                break;
                            }
                        }
                    }
                }
                // Pairs each product row with its own component list so the client receives them
                // nested.
                dataList.Add(new
                {
                    product = product,
                    goodsList = productGoodsList
                });
            }
            var res = new
            {
                deviceInfo = deviceInfo,
                data = dataList
            };
            // The same deviceInfo/data shape is used by the early empty response above.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(res), "操作成功！", context);
        }
    }
}
