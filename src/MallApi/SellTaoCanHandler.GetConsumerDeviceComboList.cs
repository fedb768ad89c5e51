/*
 * Looks up one device record by product code and device number, joined with its consumer,
 * material, brand code and address, and returns it with the packages sold for that product.
 * Packages are found in two steps: bill numbers linked to the product code come from
 * sms_PackageGoods, then enabled, undeleted materials of the requested brand whose code is in that
 * set are loaded. Each package gets its goods lines and the insurance products whose contrast
 * models include the device's model. Every path writes one Ajax response and returns; when nothing
 * matches, combox is an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Web.WebAPI.API;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using System.Net;
using Bralera.Web.Areas.Sms.Models;
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        /// <summary>
        /// 查找用户序列号查套餐
        /// </summary>
        /// <param name="context"></param>
        public void GetConsumerDeviceComboList(HttpContext context)
        {
            string ProductCode = context.Request["ProductCode"];//序列号
            string Brand = context.Request["Brand"];//品牌
            string DeviceNo = context.Request["DeviceNo"];//设备号
            // Only ProductCode is required; Brand and DeviceNo are passed to the queries as
            // received.
            if (string.IsNullOrEmpty(ProductCode))
            {
                APIUtility.AjaxFail("-1", "输入关键字查询", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var query1 = ParamQuery.Instance()
                 .Select("C.MaterialName,C.Model,A.SerialNum,E.Text as UsedBrand,F.DetailAddress,B.Mobile,B.Tel,B.Name,C.Pic")
                 .From($"sms_DeviceRecord A \r\nleft join sms_Consumer B on B.ConsumerID=A.ConsumerID  \r\nleft join sms_material C on C.MaterialCode=A.ProductCode\r\nleft join sys_code E on E.Code=C.UsedBrand \r\nleft join sms_ConsumerAddress F on F.ID=A.ConsumerAddressId")
                 .AndWhere("A.ProductCode", ProductCode)
                 .AndWhere("A.DeviceNo", DeviceNo);
            var dynamic1 = new sms_DeviceRecordService().GetDynamic(query1, true);
            // No matching device record still counts as success: sms_DeviceRecord is null and
            // combox is empty.
            if (dynamic1 == null)
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { sms_DeviceRecord = dynamic1, combox = new List<dynamic>() }), "操作成功！", context);
                return;
            }
            // Pic is rewritten only when it holds a string, so a null or non-string value is left
            // as is; for example "/Upload/a.jpg" becomes the ProductImg setting followed by
            // "/a.jpg".
            if (dynamic1.Pic is string)
                dynamic1.Pic = ZConfig.GetOtherConfigString("ProductImg") + dynamic1.Pic.Replace("/Upload", "");
            // The device model is kept here because insurance products are matched against it
            // further down.
            string Model = dynamic1.Model;
            var dynamicList = new sms_PackageGoodsService().GetDynamicList(ParamQuery.Instance().Select("BillNo").AndWhere("GoodNo", ProductCode).AndWhere("EquipmentType", 618));
            if (dynamicList.Count == 0)
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { sms_DeviceRecord = dynamic1, combox = new List<dynamic>() }), "操作成功！", context);
                return;
            }
            // Builds a quoted, comma-separated list for the In condition below; bills X1 and X2
            // give "'X1','X2'".
            string BillNo = string.Join(",", dynamicList.Select(x => "'" + x.BillNo + "'"));
            //查询所有套餐
            var query = ParamQuery.Instance()
                .Select("MaterialCode,MaterialName,ServiceTimes,LimitedTime,SalePrice,BindSecuritys")
                .AndWhere("EquipmentType", 732)
                .AndWhere("Deleted", 0)
                .AndWhere("IsEnable", 1)
                .AndWhere("MaterialCode", BillNo, Cp.In)
                .AndWhere("UsedBrand", Brand);
            var productgoods = new sms_productGoodsService();
            var list = new sms_materialService().GetDynamicList(query);
            var newList = new List<dynamic>();
            foreach (var item in list)
            {
                // Loads this package's undeleted goods lines, each with the goods' material name.
                var paramsProGoods = ParamQuery.Instance().Select("B.MaterialName,A.Num")
                    .From("sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo")
                    .AndWhere("A.BillNo", item.MaterialCode)
                    .AndWhere("A.deleted", 0);
                List<dynamic> list1 = productgoods.GetDynamicList(paramsProGoods);
                foreach (var item1 in list1)
                {
                    // Num is cast to int and given a unit suffix, so 2 becomes "2个".
                    item1.Num = ((int)item1.Num).ToString() + "个";
                }
                List<dynamic> list2 = new List<dynamic>();
                //套餐绑定的产品
                string BindSecuritys = item.BindSecuritys;
                if (!string.IsNullOrEmpty(BindSecuritys))
                {
                    var sms_SecurityProductService = new sms_SecurityProductService();
                    var sms_SecurityContrastService = new sms_SecurityContrastService();
                    // BindSecuritys holds product numbers separated by '|'; "|A|B|" yields A and
                    // B, because empty pieces are skipped below.
                    string[] _list = BindSecuritys.Split('|');
                    foreach (var oneKey in _list)
                    {
                        if (oneKey == "")
                        {
                            continue;
                        }
                        //查询当前保险主产品
                        var sms_SecurityProductDynamic = sms_SecurityProductService.GetDynamic(ParamQuery.Instance().Select("Name,ExtendYearName,SellPrice").AndWhere("Number", oneKey), true);
                        // Each contrast row for this product holds a comma-separated list of
                        // models it covers.
                        var securityPoductList = sms_SecurityContrastService.GetDynamicList(ParamQuery.Instance().Select("Model").AndWhere("ProductID", oneKey));
                        foreach (var oneSecurity in securityPoductList)
                        {
                            string Model2 = oneSecurity.Model;
                            string[] ModelAry = Model2.Split(',');
                            //判断所选型号是否在里面
                            if (ModelAry.Contains(Model))
                            {
                                list2.Add(new { NameType = sms_SecurityProductDynamic.Name, NameExtend = sms_SecurityProductDynamic.ExtendYearName, price = sms_SecurityProductDynamic.SellPrice });
                                // Stopping at the first matching row adds each insurance product
                                // at most once per package.
                                break;
                            }
                        }
                    }
                }
                // Each entry pairs the package row with its goods lines and its matched insurance
                // products.
                newList.Add(new { item, product = list1, SecurityList = list2 });
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { sms_DeviceRecord = dynamic1, combox = newList }), "操作成功！", context);
        }
    }
}
