/*
 * Answers a lookup by device number with that device's consumer products and the owner's contact
 * details, serialized as JSON. One query loads the products with their material data and another
 * loads the owner's name, mobile and address. Each product row is then changed in place: its goods
 * are counted per class, its limited time is turned from days into years, and its bound security
 * products may set an extension period in years that depends on the requested model.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class SellTaoCanHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// 根据序列号查询   消费者产品列表
        /// </summary>
        /// <param name="context"></param>
        public void GetConsumerComboListByDeviceNo(HttpContext context)
        {
            string DeviceNo = context.Request["DeviceNo"];
            string model = context.Request["model"];
            // A missing or empty DeviceNo ends the request with a fail response and NotAcceptable
            // status before any query runs.
            if (string.IsNullOrEmpty(DeviceNo))
            {
                APIUtility.AjaxFail("-1", "输入关键字查询", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The left join keeps consumer products that have no matching material row; isnull
            // turns missing ServiceTimes and SalePrice into 0, and SecurityExtendYearName starts
            // at 0 on every row.
            ParamQuery query = ParamQuery.Instance()
               .Select("b.BindSecuritys,b.MaterialCode,b.LimitedTime,a.SerialNum,a.ProductCode,a.ProductName,isnull(b.ServiceTimes,0) ServiceTimes,isnull(b.SalePrice,0) SalePrice,0 SecurityExtendYearName")
               .From("sms_consumerProduct a\r\nleft join sms_material b on a.productcode=b.MaterialCode")
               .AndWhere("a.DeviceNo", DeviceNo);
            var materialService = new sms_consumerProductService().GetDynamicList(query);
            var device = new sms_DeviceRecordService();
            var deviceParams = ParamQuery.Instance()
                .Select("C.Name ConsumerName,C.Mobile,B.DetailAddress ")
                .From("sms_DeviceRecord A  left join sms_ConsumerAddress B on A.ConsumerAddressId=B.id left join sms_Consumer C on C.ConsumerID = A.ConsumerID")
                .AndWhere("A.DeviceNo", DeviceNo);
            // Reads one row holding the owner's name, mobile and address, reached through the
            // device record.
            var deviceRecord = device.GetDynamic(deviceParams);
          
            foreach (var item in materialService)
            {
                var MaterialCode = item.MaterialCode;
                ParamQuery paramqy = ParamQuery.Instance();
                // Counts the goods listed under this product's bill number, grouped by the
                // sys_code text that each good's usedtype maps to; goods whose usedtype has no
                // such code drop out through the inner join.
                paramqy.Select("c.text ClassName,count(*) ClassCount")
                           .From(" sms_productGoods a inner join sms_material b on a.goodno=b.MaterialCode inner join (" +
                           " select Code as value,Text as text from sys_code where ParentCode in (select Code from sys_code where ParentCode=990 and CodeType='EquipmentType' and IsEnable='1') or ParentCode=990 or Code=990 )"+
                           "c on b.usedtype=c.value")
                           .AndWhere("a.billno", MaterialCode)
                           .GroupBy("c.text");
                var GoodService = new sms_materialService();
                var goodRecord = GoodService.GetDynamicList(paramqy);

                // LimitedTime holds days: 730 becomes "2年", and 500 (1.37) rounds to "1年".
                int addWarranty = (int)Math.Round(Convert.ToDecimal(item.LimitedTime) / 365);
                item.LimitedTime = addWarranty.ToString() + "年";
                item.goodslist = goodRecord;
                
                if (!string.IsNullOrEmpty(item.BindSecuritys))
                {
                    sms_SecurityProductService securityProduct = new sms_SecurityProductService();
                    sms_SecurityContrastService securityContrast = new sms_SecurityContrastService();
                    // Bound numbers are separated by '|', so "A|B|" yields A, B and an empty
                    // entry, which is skipped.
                    string[] bindproduct = item.BindSecuritys.Split('|');
                    foreach (string productnumber in bindproduct)
                    {
                        if (productnumber == "")
                        {
                            continue;
                        }
                        var param = ParamQuery.Instance().Select("Name,ExtendYearName,SellPrice")
                           .AndWhere("Number", productnumber);
                        var securityRecord = securityProduct.GetDynamic(param);
                        var param1 = ParamQuery.Instance().Select("Model")
                           .AndWhere("ProductID", productnumber);
                        var securityrecord1 = securityContrast.GetDynamicList(param1);
                        // The first contrast row whose comma-separated Model list contains the
                        // requested model sets the extension as days / 365, rounded; break leaves
                        // only this inner loop, so a later bound product can overwrite the value.
                        foreach (var securitycontrast in securityrecord1)
                        {
                            string model1 = securitycontrast.Model;

                            string[] modelArr = model1.Split(',');
                            if (modelArr.Contains(model))
                            {
                                item.SecurityExtendYearName = Math.Round(Convert.ToDecimal(securityRecord.ExtendYearName) / 365);
                                break;
                            }
                        }

                    }
                }

            }
            
            // The product list is returned with the fields that the loop above changed.
            Bralera.Utils.APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject(new { device = deviceRecord, goodslist = materialService }), "操作成功！", context);

        }
    }
}
