/*
 * Looks up one consumer device by product code and serial number, then lists the combo packages
 * offered for that product and returns both as JSON. The device row supplies the model, which
 * later decides which bound value-added service applies to each package. Packages are found
 * through package-goods rows, narrowed to enabled, undeleted materials of the requested brand, and
 * each is filled with its goods, gifts and a matched service name and extension in years.
 */
using System;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Linq;
using System.Web;
using Bralera.Web.WebAPI.API;
using System.Net;
using System.Collections.Generic;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 处理手机端请求的
    /// </summary>
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        /// <summary>
        /// 传入客户端关联设备批次表中指定的产品型号，返回客户端关联设备批次表中指定关联设备批次ID，以及产品型号可以等于自己的搭配套餐，如果存在套餐里面返回套餐绑定的增值服务超出时间计算等
        /// </summary>
        /// <param name="context"></param>
        public void GetConsumerDeviceComboList1(HttpContext context)
        {

            //产品型号 
            var ProductCode =context.Request["ProductCode"];
            //产品品牌
            var Brand = context.Request["Brand"];
            //SN
            var DeviceNo = context.Request["DeviceNo"];
            if (string.IsNullOrEmpty(ProductCode))
            {
                APIUtility.AjaxFail("-1", "输入关键字查询", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Joins the device record with its consumer, material, brand code and address,
            // filtered by both ProductCode and DeviceNo; GetDynamic with true yields a single row
            // or null, as the check below relies on.
            ParamQuery q = ParamQuery.Instance().Select("A.ProductCode,C.MaterialName,C.Model,A.SerialNum,E.Text as UsedBrand,F.DetailAddress,B.Mobile,B.Tel,B.Name,C.Pic").From("sms_DeviceRecord A \r\nleft join sms_Consumer B on B.ConsumerID=A.ConsumerID  \r\nleft join sms_material C on C.MaterialCode=A.ProductCode\r\nleft join sys_code E on E.Code=C.UsedBrand \r\nleft join sms_ConsumerAddress F on F.ID=A.ConsumerAddressId").AndWhere("A.ProductCode", ProductCode).AndWhere("A.DeviceNo", DeviceNo);
            var productinfo = new sms_DeviceRecordService().GetDynamic(q, true);
            if (productinfo == null)
            {
                APIUtility.AjaxFail("-1", "未找到设备信息", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string picPath = productinfo.Pic as string;
            if (!string.IsNullOrEmpty(picPath))
            {
                // Swaps the stored upload path for the configured image prefix, e.g.
                // "/Upload/a.jpg" becomes prefix + "/a.jpg"; Replace removes every "/Upload"
                // occurrence, not just the first.
                productinfo.Pic = ZConfig.GetOtherConfigString("ProductImg") + picPath.Replace("/Upload", "");
            }
            string CurrModel = productinfo.Model;
  
            //获取套餐产品和赠品商品
            var Bill = new sms_PackageGoodsService().GetDynamicList(ParamQuery.Instance().Select("BillNo").AndWhere("GoodNo", ProductCode).AndWhere("EquipmentType", 618));
            // With no packages the reply keeps the same shape, with an empty Combolist, so the
            // client can read both keys either way.
            if (Bill.Count == 0)
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { productinfo, Combolist = new List<object>() }), "操作成功！", context);
                return;
            }
            // 绑定的增值服务id
            string str_bindSecurityID = string.Join(",", Bill.Select(x => "'" + x.BillNo + "'"));
            //获取绑定的增值服务
            var bindSecurityList = new sms_materialService().GetDynamicList(ParamQuery.Instance().Select("'' as SecurityName,0 as SecurityExtendYear,MaterialCode,MaterialName,ServiceTimes,LimitedTime,SalePrice,BindSecuritys").AndWhere("EquipmentType", 732).AndWhere("Deleted", 0).AndWhere("IsEnable", 1).AndWhere("MaterialCode", str_bindSecurityID, Cp.In).AndWhere("UsedBrand", Brand));
            List<dynamic> Combolist = new List<dynamic>();
            sms_productGoodsService proser = new sms_productGoodsService();
            foreach (dynamic item in bindSecurityList)
            {
                //获取出套餐中绑定的商品
                List<dynamic> ProductGoodsList = proser.GetDynamicList(ParamQuery.Instance().Select("B.SalePrice,C.text as MaterialName,A.Num").From("sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo left join sys_code C on B.UsedType=C.Code").AndWhere("A.BillNo", item.MaterialCode).AndWhere("A.deleted", 0));
                foreach (var goods in ProductGoodsList)
                {
                    // Writes Num back as an int, so the serialized goods carry a whole number
                    // whatever numeric type the query returned.
                    goods.Num = (int)goods.Num;
                }
                //获取出套餐里面的赠品
                List<dynamic> PackageGoodsList = proser.GetDynamicList(ParamQuery.Instance().Select("B.MaterialName,A.Num").From("sms_GiveGoods A left join sms_material B on B.MaterialCode=A.GoodNo left join sys_code C on B.UsedType=C.Code").AndWhere("A.BillNo", item.MaterialCode));
                foreach (var goods in PackageGoodsList)
                {
                    goods.Num = (int)goods.Num;
                }

                item.PackageGoodsList = ProductGoodsList;
                item.PackageGiveGoodsList = PackageGoodsList;
                string SecurityProductCode = item.BindSecuritys;
                if (!string.IsNullOrEmpty(SecurityProductCode))
                {
                    var SecurityProductSer = new sms_SecurityProductService();
                    var SecurityContrastSer = new sms_SecurityContrastService();
                    // BindSecuritys holds service numbers separated by '|'; empty pieces, e.g.
                    // from "|P1||P2", are skipped below.
                    var proID = SecurityProductCode.Split('|');
                    foreach (var ID in proID)
                    {
                        if (ID == "")
                        {
                            continue;
                        }
                        //增值服务名
                        var SecurityProduct = SecurityProductSer.GetDynamic(ParamQuery.Instance().Select("Name,ExtendYearName,SellPrice").AndWhere("Number", ID), true);
                        var SecurityContrastList = SecurityContrastSer.GetDynamicList(ParamQuery.Instance().Select("Model").AndWhere("ProductID", ID));
                        foreach (var record in SecurityContrastList)
                        {

                            string modes = record.Model;
                            // Model is a comma-separated list and only an exact match with the
                            // device's model counts. The break leaves only this inner loop, so a
                            // later service number that also matches overwrites the name and
                            // years.
                            string[] mArr = modes.Split(',');
                            if (mArr.Contains(CurrModel))
                            {
                                item.SecurityName = SecurityProduct.Name;
                                // ExtendYearName is a day count turned into whole years by integer
                                // division, e.g. 730 gives 2 and 400 gives 1.
                                item.SecurityExtendYear = Convert.ToInt32(SecurityProduct.ExtendYearName) / 365;
                                break;
                            }
                          

                        }
                    }


                }

                // Each package is wrapped as an anonymous object, so it serializes as {"item":
                // {...}} rather than bare.
                Combolist.Add(new { item });


            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { productinfo, Combolist }), "操作成功！", context);
        }
    }
}
