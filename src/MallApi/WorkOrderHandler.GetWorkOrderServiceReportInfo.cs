/*
 * Builds the service report for one work order and returns it as a list of name/value pairs. One
 * joined SQL row supplies the order, consumer, worker and code texts, and further queries on the
 * same db context then enrich that dynamic row with product, address, work-order-info and
 * fault-reason data. A display kind is derived from the service type and the order's kind name,
 * and the repair type can override it when the site setting is "XHX". That kind and the service
 * type choose which fee lines go into the HTML fragments stored on the row before every column is
 * sent back through APIUtility.AjaxSuccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        

        #region 工单服务报告
        /// <summary>
        ///  服务报告信息
        /// </summary>        
        public void GetWorkOrderServiceReportInfo(HttpContext context, string sign)
        {
            // The HttpRequest indexer looks the key up across query string, form, cookies and
            // server variables, so "workorderid" may arrive by any of them.
            var request = context.Request;
            var WorkOrderID = request["workorderid"];
            int billstauts = 0;
            var db = Core.Db.Context();
            // The empty-string columns such as PdfUrl, Feejson, MaterialJson, PicUrl, serviceName,
            // UsedBrand, MaterialName, SerialNo1 and both TDS fields exist so the dynamic row
            // already carries those members for the code below to fill. The inner join drops
            // orders without a consumer row. The sys_code joins turn codes into text, and
            // IsInContract falls back to '保外' when no code matches, while IsInContractName keeps
            // the raw code. BuyDate is formatted with style 23 (yyyy-mm-dd).
            var query = db.Sql(@"
                   select  '' PdfUrl, '' Feejson,'' MaterialJson,'' PicUrl,A.ConsumerAddressID,  A.GetUserFee, A.UserFeeJson,A.WorkOrderID,A.FactoryWO,A.FactoryWO_Id,'' as serviceName,B.Name ,
                    B.Mobile  ,B.DetailAddress  ,A.FactoryKindName as kind_name,D.WorkerName,'' as UsedBrand 
                    ,A.WorkerAppointDate+' '+A.WorkerTimeSlot workerAppointDate,A.WorkerAppointDate serviceTime
                     ,'' as MaterialName   ,Code.Text ServiceType,Code3.Text RepairType,'' as SerialNo1 , CONVERT(varchar(100),A.BuyDate, 23) BuyDate,'' AS RawWaterTDS, '' AS PurificatWaterTDS
					,ISNULL(Code2.Text,'保外') IsInContract,A.IsInContract as IsInContractName,  A.FailurePhenomenon AS FaultType,A.FailureCause AS FaultChild,A.MaintenanceMeasures AS FaultDetail
				    from sms_WorkOrder A with(nolock) inner join sms_Consumer B with(nolock)
                    on A.ConsumerID=B.ConsumerID
                    left join sms_worker D with(nolock)  on D.WorkerCode=A.WorkerID
                    left join  sys_code Code with(nolock) on A.ServiceType=Code.Code
					left join  sys_code Code2 with(nolock) on A.IsInContract=Code2.Code
                    left join  sys_code Code3 with(nolock) on A.RepairType=Code3.Code
                    where A.WorkOrderID=@0 ", WorkOrderID).QuerySingle<dynamic>() ;
            string userSign = string.Empty;
            string brand = "";
            // When no row is found, or its WorkOrderID is empty, the method returns without
            // writing any response.
            if (query == null || string.IsNullOrEmpty(query.WorkOrderID)) return;

            string materialName = string.Empty;
            string usedBrand = "";
            string serialNo = "";
            // Product rows for the order give the model list, the serial list and the brand.
            var products = db.Sql(@" select Model,BrandName,SerialNum,Brand from sms_WorkOrderProducts where billno=@0", WorkOrderID)
                .QueryMany<sms_WorkOrderProducts>();
            // Models and serial numbers are joined with a trailing "/" after each one. For
            // example, products "A1" and "B2" build "A1/B2/", which the TrimEnd below cuts to
            // "A1/B2". brand ends up holding the last product's Brand.
            foreach (var item in products)
            {
                materialName = materialName + item.Model + "/";
                serialNo = serialNo + item.SerialNum + "/";
                brand = item.Brand;
            }
            int consumerAddressId = query.ConsumerAddressID;
            // When the order's ConsumerAddressID has a row in sms_ConsumerAddress, its
            // DetailAddress replaces the consumer's own address from the main query.
            var consumeraddress = db.Sql(@" select DetailAddress from sms_ConsumerAddress where id=@0", consumerAddressId).QuerySingle<sms_ConsumerAddress>();
            if (consumeraddress != null) query.DetailAddress = consumeraddress.DetailAddress;
            // TrimEnd removes every trailing "/", so models "A1" and null give "A1//" and then
            // "A1".
            materialName = materialName.TrimEnd(new char[] { '/' });
            // UsedBrand comes from the first product's BrandName, or "" when there are no
            // products.
            usedBrand = products.Count > 0 ? products[0].BrandName : "";
            query.MaterialName = materialName;
            query.UsedBrand = usedBrand;

            // The service company name is read from the "UseCompany" config entry, not from the
            // order.
            query.serviceName = ZConfig.GetConfigString("UseCompany");
            query.SerialNo1 = serialNo.TrimEnd(new char[] { '/' });
            // All info rows for the order are loaded once and picked by TypeCode with
            // FirstOrDefault. "890" fills RawWaterTDS, "891" fills PurificatWaterTDS, "usersign"
            // supplies the signature picture, and "661" titled "服务报告照片" supplies PdfUrl. Missing
            // TDS rows become "".
            var WorkOrderInfos = db.Sql(@" select * from sms_WorkOrderInfo where WorkOrderID=@0", WorkOrderID).QueryMany<sms_WorkOrderInfo>();
            var TDSBefore = WorkOrderInfos.Where(p => p.TypeCode == "890").FirstOrDefault();
            var TDSAfter = WorkOrderInfos.Where(p => p.TypeCode == "891").FirstOrDefault();
            query.RawWaterTDS = TDSBefore != null ? TDSBefore.Content : "";
            query.PurificatWaterTDS = TDSAfter != null ? TDSAfter.Content : "";
            var sign1 = WorkOrderInfos.Where(p => p.TypeCode == "usersign").FirstOrDefault();
            if (sign1 != null)
            {
                userSign = sign1.Pic;
            }
            var pdfphoto1 = WorkOrderInfos.Where(p => p.TypeCode == "661" && p.Title == "服务报告照片").FirstOrDefault();
            if (pdfphoto1 != null)
            {
                query.PdfUrl = pdfphoto1.Pic;
            }
            // The raw fault codes are copied before the row's fields are overwritten, so each
            // lookup below uses the original code.
            string faultType = query.FaultType;
            string faultChild = query.FaultChild;
            string faultDetail = query.FaultDetail;



            // Each of the three codes is looked up in sys_faultReason. The field is replaced only
            // when a row with non-empty Text exists; otherwise the raw code stays in the report.
            var faultReason1 = db.Sql(@" select Text from sys_faultReason where code=@0", faultType).QuerySingle<sys_faultReason>();
            if (faultReason1 != null && !string.IsNullOrEmpty(faultReason1.Text))
            {
                query.FaultType = faultReason1.Text;
            }
            var faultReason2 = db.Sql(@" select Text from sys_faultReason where code=@0", faultChild).QuerySingle<sys_faultReason>();
            if (faultReason2 != null && !string.IsNullOrEmpty(faultReason2.Text))
            {
                query.FaultChild = faultReason2.Text;
            }
            var faultReason3 = db.Sql(@" select Text from sys_faultReason where code=@0", faultDetail).QuerySingle<sys_faultReason>();


            if (faultReason3 != null && !string.IsNullOrEmpty(faultReason3.Text))
            {
                query.FaultDetail = faultReason3.Text;
            }


            // The dynamic fields are turned into strings, with null becoming "", so the Contains
            // checks below cannot hit a null.
            string factoryKindName = query.kind_name == null ? "" : query.kind_name.ToString();

            string ffworkorderid = query.FactoryWO == null ? "" : query.FactoryWO.ToString();


            string id = query.FactoryWO_Id == null ? "" : query.FactoryWO_Id.ToString();

            string usedBrandStr = query.UsedBrand == null ? "" : query.UsedBrand.ToString();


            // The service type text picks the display kind, tested in order: installation, then
            // maintenance, then repair. For installation with kind "以旧换新xx", the result is "以旧换新".
            // A non-empty installation kind matching none of the three keywords becomes "常规安装". An
            // empty installation kind stays empty here and is set by the default further down.
            string serviceTypeStr = query.ServiceType == null ? "" : query.ServiceType.ToString();
            if (serviceTypeStr.Contains("安装"))
            {
                if (!string.IsNullOrEmpty(factoryKindName))
                {
                    if (factoryKindName.Contains("移机"))
                    {
                        factoryKindName = "移机";
                    }
                    else if (factoryKindName.Contains("拆机"))
                    {
                        factoryKindName = "拆机";
                    }
                    else if (factoryKindName.Contains("以旧换新"))
                    {
                        factoryKindName = "以旧换新";
                    }
                    else 
                    {
                        factoryKindName = "常规安装";
                    }
                }
            }
            else if (serviceTypeStr.Contains("保养"))
            {
                factoryKindName = "保养";
            }
            else if (serviceTypeStr.Contains("维修"))
            {
                // In the repair branch, any kind without "机器鉴定" collapses to "维修", including an
                // empty one.
                if (factoryKindName.Contains("机器鉴定"))
                {
                    factoryKindName = "机器鉴定";
                }
                else
                {
                    factoryKindName = "维修";
                }

            }
            // Kinds still empty, such as an installation with no kind name or a service type
            // matching no branch, default to "常规安装".
            if (string.IsNullOrEmpty(factoryKindName))
                factoryKindName = "常规安装";




            var settings = SettingsManager.GetMasterSettings(false);
            // For site "XHX" the repair type text overrides the kind. The checks are separate ifs,
            // so when several keywords match, the last one wins. For example, "上门安装鉴定单" ends as
            // "机器鉴定". A repair type matching no keyword keeps the kind derived above.
            if (!string.IsNullOrEmpty(settings.CurrentSite) && settings.CurrentSite == "XHX")
            {
                string repairType = query.RepairType == null ? "" : query.RepairType.ToString(); 
                if (repairType.Contains("上门安装"))
                {
                    factoryKindName = "常规安装";
                }
                if (repairType.Contains("上门拆机") || repairType.Contains("自费拆机"))
                {
                    factoryKindName = "拆机";
                }
                if (repairType.Contains("自费安装"))
                {
                    factoryKindName = "移机";
                }
                if (repairType.Contains("上门维修"))
                {
                    factoryKindName = "性能维修";
                }
                if (repairType.Contains("鉴定单"))
                {
                    factoryKindName = "机器鉴定";
                }
                if (repairType.Contains("自费保养") || repairType.Contains("清洗") || repairType.Contains("O2O"))
                {
                    factoryKindName = "更换滤芯";
                }
                if (repairType.Contains("保养检测"))
                {
                    factoryKindName = "产品保养";
                }
            }

            // The derived kind is written to kind_name only when the order had none, but
            // factoryKindName still drives the fee layout below either way.
            if (string.IsNullOrEmpty(query.kind_name))
            {
                query.kind_name = factoryKindName;
            }


            var pdfmaterials = new List<object>();
            // Materials used on the order feed both the material rows and the fee sums.
            var Materials = db.Sql("select * from sms_WorkOrderMaterials with(nolock) where BillNo=@0  ", WorkOrderID)
                .QueryMany<sms_WorkOrderMaterials>();

            // Sum over nullable decimals skips null Money values and yields 0 when nothing has
            // UsedSource 4408, so .Value gets 0 in that case.
            decimal materialsMeony = Materials.Where(p => p.UsedSource == 4408).Sum(x => x.Money).Value;
            decimal renPrice = materialsMeony;
            decimal anzhuang = 0;//服务费
            decimal qingxiFee = 0;//清洗费
            decimal yuancengfei = 0;//远程费
            decimal caiLiaoFee = 0;//材料费、配件费
            decimal otherFee = 0;//其他费用

            // Each entry of UserFeeJson adds its FeeNum to one bucket chosen by FeeItemName, and
            // names not listed are ignored. For example, entries 安装费 100, 上门费 30 and 清洗费 20 give
            // anzhuang 130 and qingxiFee 20. No fee JSON leaves every bucket at 0.
            if (!string.IsNullOrEmpty(query.UserFeeJson))
            {
                List<UserFeeObject> feeitems = JsonHelper.ToObject<List<UserFeeObject>>(query.UserFeeJson);
                foreach (var item in feeitems)
                {
                    switch (item.FeeItemName)
                    {
                        case "安装费":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "上门费":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "拆机费":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "维修费":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "清洗费":
                            qingxiFee += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "现场勘查费":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "非模块化保养":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "模块化保养":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "保养服务费":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "远程费":
                            yuancengfei += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "材料费":
                            caiLiaoFee += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "配件费":
                            caiLiaoFee += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "二次安装":
                            anzhuang += Convert.ToDecimal(item.FeeNum);
                            break;
                        case "其他费用":
                            otherFee += Convert.ToDecimal(item.FeeNum);
                            break;


                    }
                }


            }
            // Despite their names, feejson and materialJson hold HTML fragments made of "flex"
            // divs. Material names are HTML-encoded, while numbers are written as they are.
            // Currency values use ToString("C"), which formats with the current thread culture.
            // Each layout's total is the order's GetUserFee, not a sum of the lines shown.
            string feejson = "";
            string materialJson = "";
            if (serviceTypeStr.Contains("安装"))
            {
                // For installations, every material is listed with name, quantity, unit price and
                // amount.
                foreach (var item in Materials)
                {
                    materialJson += "<div class=\"flex\">";
                    materialJson += "<p>" + HttpUtility.HtmlEncode(item.Name) + "</p>";
                    materialJson += "<p>" + item.Num.ToString() + "</p>";
                    materialJson += "<p>" + item.UnitPrice.ToString() + "</p>";
                    materialJson += "<p>" + item.Money.ToString() + "</p>";
                    materialJson += "</div>";
                };

                // Removal and relocation kinds label anzhuang as their own fee and show the remote
                // fee. Other installation kinds show only the parts fee, the drilling fee, other
                // fees and the total. The drilling fee is always rendered as 0.
                if (factoryKindName.Contains("拆机"))
                {
                    feejson += "  <div class=\"flex\"\">";
                    feejson += "<p> 配件辅材费：" + (materialsMeony).ToString("C") + "</ p >";
                    feejson += "<p> 拆机费：" + (anzhuang).ToString("C") + "</ p >";
                    feejson += "</div>";


                    feejson += "  <div class=\"flex\">";
                    feejson += "<p> 打孔费：" + 0.ToString("C") + "</ p >";
                    feejson += "<p> 远程费：" + (yuancengfei).ToString("C") + "</ p >";
                    feejson += "</div>";

                    feejson += "<div class=\"flex\">";
                    feejson += "<p>其他：" + (otherFee).ToString("C") + "</p>";
                    feejson += "</div>";
                    feejson += "<div class=\"flex\">";
                    feejson += "<p>总计：" + query.GetUserFee.ToString("C") + "</p>";
                    feejson += "</div>";
                }
                else if (factoryKindName.Contains("移机"))
                {
                    feejson += "  <div class=\"flex\">";
                    feejson += "<p> 配件辅材费：" + (materialsMeony).ToString("C") + "</ p >";
                    feejson += "<p> 移机费：" + (anzhuang).ToString("C") + "</ p >";
                    feejson += "</div>";

                    feejson += "  <div class=\"flex\">";
                    feejson += "<p> 打孔费：" + 0.ToString("C") + "</ p >";
                    feejson += "<p> 远程费：" + (yuancengfei).ToString("C") + "</ p >";
                    feejson += "</div>";

                    feejson += "<div class=\"flex\">";
                    feejson += "<p>其他：" + (otherFee).ToString("C") + "</p>";
                    feejson += "</div>";
                    feejson += "<div class=\"flex\">";
                    feejson += "<p>总计：" + query.GetUserFee.ToString("C") + "</p>";
                    feejson += "</div>";
                }
                else
                {
                    feejson += "  <div class=\"flex\">";
                    feejson += "<p> 配件辅材费：" + (materialsMeony).ToString("C") + "</ p >";
                    feejson += "<p> 打孔费：" + 0.ToString("C") + "</ p >";
                    feejson += "</div>";
                    feejson += "<div class=\"flex\">";
                    feejson += "<p>其他：" + (otherFee).ToString("C") + "</p>";
                    feejson += "</div>";
                    feejson += "<div class=\"flex\">";
                    feejson += "<p>总计：" + query.GetUserFee.ToString("C") + "</p>";
                    feejson += "</div>";
                }
            }
            //保养
            else if (serviceTypeStr.Contains("保养"))
            {//保养            
                // For maintenance, each material row gets a source label. UsedSource 0 and 4408
                // both keep "工程师处购买" (the empty 4408 branch leaves the default), and any other
                // value shows "其他".
                foreach (var item in Materials)
                {
                    var IsInContract = item.IsInContract;
                    string good = "工程师处购买";
                    if (item.UsedSource.Value == 0)
                    {
                        good = "工程师处购买";
                    }
                    else if (item.UsedSource.Value == 4408)
                    {

                    }
                    else
                    {
                        good = "其他";
                    }
                    materialJson += "<div class=\"flex\">";
                    materialJson += "<p>" + HttpUtility.HtmlEncode(item.Name) + "</p>";
                    materialJson += "<p>" + item.Num.ToString() + "</p>";
                    materialJson += "<p>" + item.UnitPrice.ToString() + "</p>";
                    materialJson += "<p>" + good + "</p>";
                    materialJson += "<p>" + item.Money.ToString() + "</p>";
                    materialJson += "</div>";
                };
                // Ylong uses the same filter as materialsMeony, so it equals that amount.
                decimal Ylong = Materials.Where(p => p.UsedSource == 4408).Sum(x => x.Money).Value;
                feejson += "  <div class=\"flex\">";
                // A non-zero anzhuang shows the filter-change service fee and a zero filter fee.
                // Otherwise the service fee shows 0 and the filter fee shows Ylong. For example,
                // with no service fee and 4408 materials of 50 and 30, 滤芯费 shows 80.
                if (anzhuang != 0)
                {
                    feejson += "<p> 换芯服务费：" + (anzhuang).ToString("C") + "</ p >";
                    feejson += "<p> 滤芯费：" + (0).ToString("C") + "</ p >";
                }
                else
                {
                    feejson += "<p> 换芯服务费：" + (0).ToString("C") + "</ p >";
                    feejson += "<p> 滤芯费：" + (Ylong).ToString("C") + "</ p >";
                }
                feejson += "</div>";
                feejson += "  <div class=\"flex\">";

                // Cleaning and remote fees come from the fee JSON buckets whichever case above
                // applied.
                feejson += "<p> 清洗消毒费：" + (qingxiFee).ToString("C") + "</ p >";                
                feejson += "<p> 远程费：" + (yuancengfei).ToString("C") + "</ p >";
                feejson += "</div>";
                feejson += "<div class=\"flex\">";
                feejson += "<p>其他：" + (otherFee).ToString("C") + "</p>";
                feejson += "</div>";
                feejson += "<div class=\"flex\">";
                feejson += "<p>总计：" + query.GetUserFee.ToString("C") + "</p>";
                feejson += "</div>";
            }//保养
            else if (serviceTypeStr.Contains("维修"))
            {
                // The 4408 materials split by EquipmentType: rows other than "990" count as parts
                // and auxiliary materials (weiNing), and rows with "990" count as the filter fee
                // (Ylonga).
                decimal weiNing = Materials.Where(x => x.EquipmentType != "990" && x.UsedSource == 4408).Sum(x => x.Money).Value;
                decimal Ylonga = Materials.Where(x => x.EquipmentType == "990" && x.UsedSource == 4408).Sum(x => x.Money).Value;
                // This div is opened before the branch and closed inside either branch, after the
                // remote fee line.
                feejson += "  <div class=\"flex\">";
                // Only the raw IsInContractName code "803" shows the real repair, parts and filter
                // amounts. Any other code shows those three as 0 but still shows the remote fee.
                // The materials are listed the same way in both cases.
                if (query.IsInContractName == "803")
                {
                    foreach (var item in Materials)
                    {
                        materialJson += "<div class=\"flex\">";
                        materialJson += "<p>" + HttpUtility.HtmlEncode(item.Name) + "</p>";
                        materialJson += "<p>" + item.Num.ToString() + "</p>";
                        materialJson += "<p>" + item.UnitPrice.ToString() + "</p>";
                        materialJson += "<p>" + item.Money.ToString() + "</p>";
                        materialJson += "</div>";
                    };
                    feejson += "<p> 保外维修费：" + anzhuang.ToString("C") + "</ p >";
                    feejson += "<p> 远程费：" + (yuancengfei).ToString("C") + "</ p >";
                    feejson += "</div>";
                    feejson += "  <div class=\"flex\">";
                    feejson += "<p> 配件辅材费：" + (weiNing).ToString("C") + "</ p >";
                    feejson += "<p> 滤芯费：" + (Ylonga).ToString("C") + "</ p >";
                }
                else
                {
                    foreach (var item in Materials)
                    {
                        materialJson += "<div class=\"flex\">";
                        materialJson += "<p>" + HttpUtility.HtmlEncode(item.Name) + "</p>";
                        materialJson += "<p>" + item.Num.ToString() + "</p>";
                        materialJson += "<p>" + item.UnitPrice.ToString() + "</p>";
                        materialJson += "<p>" + item.Money.ToString() + "</p>";
                        materialJson += "</div>";
                    };
                    feejson += "<p> 保外维修费：" + (0).ToString("C") + "</ p >";
                    feejson += "<p> 远程费：" + (yuancengfei).ToString("C") + "</ p >";
                    feejson += "</div>";
                    feejson += "  <div class=\"flex\">";
                    feejson += "<p> 配件辅材费：" + (0).ToString("C") + "</ p >";
                    feejson += "<p> 滤芯费：" + (0).ToString("C") + "</ p >";
                }
                // This closes the second div that either branch opened for the parts and filter
                // lines.
                feejson += "</div>";
                feejson += "<div class=\"flex\">";
                feejson += "<p>其他：" + (otherFee).ToString("C") + "</p>";
                feejson += "</div>";
                feejson += "<div class=\"flex\">";
                feejson += "<p>总计：" + query.GetUserFee.ToString("C") + "</p>";
                feejson += "</div>";
            }

            // When the service type matches none of the three branches, both fragments stay empty
            // and are still written.
            query.Feejson = feejson;
            query.MaterialJson = materialJson;
            query.PicUrl = userSign;
            // The cast relies on the dynamic row also being an IDictionary<string, object>. That
            // way every column, including the placeholders filled above, becomes one {name, val}
            // entry.
            var json = (IDictionary<string, object>)query;
            var reval = new List<object>();
            foreach (var item in json)
            {
                reval.Add(new
                {
                    name = item.Key,
                    val = item.Value
                });
            }
            // The pair list is serialized with Utils.JsonAllStringConvert and sent with the
            // success message "操作成功".
            APIUtility.AjaxSuccess(Utils.JsonAllStringConvert.SerializeObject(reval), "操作成功", context);
        }
        #endregion
    }
}
