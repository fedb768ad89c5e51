/*
 * Builds the purchase details for one consumer combo order: the device record, the combo's goods
 * with usage counts, and the security products that fit the device model. The order and the
 * consumer product are looked up by the SerialNum request value, and the device by DeviceNo. Goods
 * come from the combo definition when the sales order has a combo material, or else from grouped
 * consumer point-warehouse rows. Used units are then counted from warehouse rows with status 811.
 * Everything is returned in one success response.
 */
namespace Bralera.Web.WebAPI.MallApi
{
    using System.Collections.Generic;
    using System.Linq;
    using Bralera.Web.WebAPI.API;
    using System.Web;
    using Bralera.Utils;
    using Bralera.Core;
    using Bralera.Web.Areas.Sms.Models;
    using Bralera.Models;

    public partial class SellTaoCanHandler : MallBaseHandler
    {
        public void GetConsumerComboBuyInfo(HttpContext context)
        {
            string SerialNum = context.Request["SerialNum"];
            // Both lookups run before SerialNum is checked, so an empty SerialNum still queries
            // with an empty bill number.
            dynamic order = new psi_salesOrderService().GetDynamic(ParamQuery.Instance().Select("*").From("psi_salesOrder").AndWhere("BillNo", SerialNum));
            dynamic consumerProduct = new sms_consumerProductService().GetDynamic(ParamQuery.Instance().Select("*").From("sms_consumerProduct").AndWhere("SaleOrderID", SerialNum));
            string DeviceNo = context.Request["DeviceNo"];
            ParamQuery paramQuery = null;
            string mobile = "";
            // With no serial number or no matching sales order, the reply carries the data "1"
            // instead of any order details.
            if (string.IsNullOrEmpty(SerialNum) || order == null)
            {
                APIUtility.AjaxSuccess("1", "操作成功！", context);
            }
            else
            {
                paramQuery = ParamQuery.Instance().Select("A.ProductCode,C.MaterialName,C.Model,A.SerialNum,E.Text as UsedBrand,F.DetailAddress,B.Mobile,B.Tel,B.Name,C.Pic")
                    .From(@"sms_DeviceRecord A 
                        left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
                        left join sms_material C on C.MaterialCode=A.ProductCode
                        left join sys_code E on E.Code=C.UsedBrand 
                        left join sms_ConsumerAddress F on F.ID=A.ConsumerAddressId")
                    .AndWhere("A.DeviceNo", DeviceNo);
                dynamic deviceInfo = new sms_DeviceRecordService().GetDynamic(paramQuery, true);
                string deviceModel = "";
                if (deviceInfo != null)
                {
                    if (!string.IsNullOrEmpty(deviceInfo.Pic))
                    {
                        // The configured ProductImg prefix replaces the "/Upload" part, so
                        // "/Upload/a.jpg" becomes the prefix followed by "/a.jpg".
                        deviceInfo.Pic = ZConfig.GetOtherConfigString("ProductImg") + deviceInfo.Pic.Replace("/Upload", "");
                    }
                    // deviceModel stays "" when there is no device or no model, and it is matched
                    // against security product models further down.
                    deviceModel = deviceInfo.Model ?? "";
                }
                // The combo is the first material that appears among this sales order's goods
                // lines.
                dynamic combo = new sms_materialService().GetDynamic(ParamQuery.Instance()
                .From("sms_material A left join psi_salesOrderGoods B on B.ProductCode=A.MaterialCode")
                .Select("A.MaterialCode,A.MaterialName,A.ServiceTimes,A.LimitedTime,A.SalePrice,A.BindSecuritys")
                .AndWhere("B.BillNo", order.BillNo));
                dynamic productList = new Dictionary<string, dynamic>();
                if (combo != null)
                {
                    // UsedNum and FOtherNum start as '0' placeholders and are only filled in when
                    // a consumer product exists.
                    productList = new sms_productGoodsService().GetDynamicList(ParamQuery.Instance().Select("B.SalePrice,B.MaterialCode,C.text as MaterialName,A.Num,'0' AS UsedNum,A.Num AS FTotalNum,'0' AS FOtherNum ")
                        .From("sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo left join sys_code C on B.UsedType=C.Code")
                        .AndWhere("A.BillNo", combo.MaterialCode)
                        .AndWhere("A.deleted", 0));

                }
                else
                {
                    // The consumer product's SerialNum is the warehouse bill number used for the
                    // fallback goods list.
                    mobile = consumerProduct != null ? consumerProduct.SerialNum : "";
                    // Single quotes are doubled so the value stays inside the SQL string literal.
                    // Each group row counts the warehouse entries that share a goods number, unit
                    // price and Num.
                    productList = new sms_ConsumerPointWarehouseService().GetDynamicList(ParamQuery.Instance().Select("count(*) Num, count(*) FTotalNum,Goodno as MaterialCode,UnitPrice SalePrice,'0' AS UsedNum,'0' AS FOtherNum ").From($"dbo.sms_ConsumerPointWarehouse where billno='{(mobile ?? "").Replace("'", "''")}' group by goodno,UnitPrice,Num"));
                }
                // Without a consumer product, the goods rows keep the values returned by their
                // query.
                if (consumerProduct != null)
                {
                    List<dynamic> usedGoodsList = new sms_productGoodsService().GetDynamicList(ParamQuery.Instance().Select("*").From("sms_ConsumerPointWarehouse").AndWhere("billno", consumerProduct.SerialNum).AndWhere("status", 811));

                    foreach (dynamic product in productList)
                    {
                        // FTotalNum must be read before Num is turned into text. With Num 3,
                        // FTotalNum becomes 3 and Num becomes "3个".
                        product.FTotalNum = (int)product.Num;
                        product.Num = ((int)product.Num).ToString() + "个";
                        product.UsedNum = 0;
                        var goodsList = new List<dynamic>();
                        foreach (dynamic usedGoods in usedGoodsList)
                        {
                            // Spaces are removed from GoodNo before the exact comparison with
                            // MaterialCode.
                            if (product.MaterialCode == usedGoods.GoodNo.Replace(" ", ""))
                            {
                                var data = product.UsedNum;
                                product.UsedNum = data + 1;
                                goodsList.Add(new { InstallDate = usedGoods.InstallDate });

                            }
                        }
                        // With 3 in total and 1 used, FOtherNum is 2.
                        product.FOtherNum = product.FTotalNum - product.UsedNum;
                        // Holds one InstallDate entry for each used unit of this material.
                        product.UsdeDateList = goodsList;
                    }
                }
                dynamic secDataList = new List<dynamic>();
                dynamic secTotalDataList = new List<dynamic>();
                // BindSecuritys is a '|'-separated list of security product numbers. Empty entries
                // are skipped, so "A|B|" yields A and B.
                string secpro = combo != null ? combo.BindSecuritys : "";
                if (!string.IsNullOrEmpty(secpro))
                {
                    var sms_SecurityProductService = new sms_SecurityProductService();
                    var sms_SecurityContrastService = new sms_SecurityContrastService();
                    var vs = secpro.Split('|');
                    foreach (var item in vs)
                    {
                        if (item == "")
                        {
                            continue;
                        }
                        var secProdinfo = sms_SecurityProductService.GetDynamic(ParamQuery.Instance().Select("Name,ExtendYearName,SellPrice").AndWhere("Number", item));
                        var bindmodelList = sms_SecurityContrastService.GetDynamicList(ParamQuery.Instance().Select("Model").AndWhere("ProductID", item));
                        foreach (var sec in bindmodelList)
                        {
                            string model = sec.Model;
                            string[] sArray = model.Split(',');
                            // Each Model value is a comma-separated list, and the device model
                            // must match one entry exactly. The break adds each security product
                            // at most once.
                            if (sArray.Contains(deviceModel))
                            {
                                secDataList.Add(new { Name = secProdinfo.Name, ExtendYearName = secProdinfo.ExtendYearName, SellPrice = secProdinfo.SellPrice });
                                break;
                            }

                        }
                    }

                }

                // The list always holds exactly one entry, which combines the combo, its goods and
                // the matching security products.
                secTotalDataList.Add(new { basic = combo, ProductList = productList, secondaryList = secDataList });

                // orderinfo is the device record, which is null when no device matched DeviceNo.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { orderinfo = deviceInfo, secondaryinfo = secTotalDataList }), "操作成功！", context);
            }

        }
    }
}
