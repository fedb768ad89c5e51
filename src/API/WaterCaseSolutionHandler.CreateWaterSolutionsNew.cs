/*
 * Turns one form post into a stored water treatment proposal. It reads option flags, lookup codes,
 * a location and two JSON lists (device groups and products with their cartridges), and resolves
 * display text through the code, address, organize and user services. It builds HTML fragments:
 * product introductions, a priced equipment table with a grand total, and one cartridge table per
 * product. It also draws a PNG schematic and saves it in a dated folder. These fragments and image
 * tags fill the placeholders of a service-manual HTML template. The material rows are inserted
 * first, then the solution record under the same WaterSolutionID. DownloadImage and IsImageHost
 * only fetch pictures from the configured image hosts.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sys.Models;
using System.Drawing;
using Newtonsoft.Json;
using System.IO;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Handler介绍:水方案
    /// </summary>
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        /// <summary>
        /// 水方案
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void CreateWaterSolutionsNew(SecureWorker user, HttpContext context)
        {
            // Any exception raised in the body, such as a FormatException from int.Parse or a
            // failed lookup, lands in the catch at the end, which returns ex.ToString() with
            // status NotImplemented.
            try
            {
               
                var repository = new sys_codeService();

                var addressRepository = new sys_addressCodeService();

                // ProductstrNew collects the introduction HTML. CartridgePriceNew and
                // ProductPriceNew do not hold prices: they collect comma-terminated picture paths,
                // which the drawing code reads later.
                string ProductstrNew = string.Empty;
                string InstructionsPicNew = string.Empty;
                string ProductPriceNew = string.Empty;
                string CartridgePriceNew = string.Empty;

                // Ends up holding the public URL of the generated schematic PNG. That URL goes
                // into the $FlowChart$ placeholder through xml.
                string LOGPath = string.Empty;//LOG路径

                // Holds the img tag for the audited flow chart picture. It replaces the $LOG$
                // placeholder, so the two names are the reverse of where each image ends up.
                string FlowChartPath = string.Empty;//流程图路径

                sms_ServiceManualService sms_ServiceManualService = new sms_ServiceManualService();

                // The template HTML comes from one service-manual row selected by a fixed manual
                // code. Only the Content column is fetched.
                string Solution= sms_ServiceManualService.GetModel(ParamQuery.Instance().Select("Content").AndWhere("ManualCode", "SM-241231-00015"), true).Content;
                sys_organizeService sys_organizeService = new sys_organizeService();
                string organizeName = string.Empty;
                string organize = sms_ServiceManualService.GetModel(ParamQuery.Instance().Select("Organize").AndWhere("ManualCode", "SM-241231-00015"), true).Organize;
                organizeName = sys_organizeService.GetModel(ParamQuery.Instance().Select("OrganizeName").AndWhere("OrganizeCode", organize), true).OrganizeName;
                string IsQianDaoGX = context.Request["IsQianDaoGX"];
                string IsZiWaiXian = context.Request["IsZiWaiXian"];
                string IsGXJ = context.Request["IsGXJ"];


                // A flag is true only when the request value is exactly "1". A missing field or
                // any other value gives false.
                bool isQianDaoGX = IsQianDaoGX == "1" ? true : false;
                bool isZiWaiXian = IsZiWaiXian == "1" ? true : false;
                bool isGXJ = IsGXJ == "1" ? true : false;

                // The CS-prefixed flags drive the drawing branch for UsedType 2031040649. The
                // unprefixed flags drive the branch for 2031040650. Both sets are stored as
                // separate columns.
                string CSIsQianDaoGX = context.Request["CSIsQianDaoGX"];
                string CSIsZiWaiXian = context.Request["CSIsZiWaiXian"];
                string CSIsGXJ = context.Request["CSIsGXJ"];
                string CSIsYL = context.Request["CSIsYL"];

                bool cSIsQianDaoGX = CSIsQianDaoGX == "1" ? true : false;
                bool cSIsZiWaiXian = CSIsZiWaiXian == "1" ? true : false;
                bool cSIsGXJ = CSIsGXJ == "1" ? true : false;
                bool cSIsYL = CSIsYL == "1" ? true : false;

                string Company = context.Request["Company"];

                string WaterParentType = context.Request["WaterParentType"];
                // Looks up the display text of WaterParentType among enabled WaterUsedType codes.
                // The Select aliases Code and Text as value and text for the model mapping.
                sys_code sys_codeModelA = repository.GetModel(ParamQuery.Instance()
                                                           .Select("Code as value,Text as text")
                                                           .AndWhere("CodeType", "WaterUsedType")
                                                           .AndWhere("IsEnable", 1)
                                                           .AndWhere("Code", WaterParentType), true);
                string WaterParentTypeName = sys_codeModelA.Text;

                string UsedType = context.Request["UsedType"];
                // UsedType is resolved against the same WaterUsedType code type as the parent
                // type.
                sys_code sys_codeModelB = repository.GetModel(ParamQuery.Instance()
                                                           .Select("Code as value,Text as text")
                                                           .AndWhere("CodeType", "WaterUsedType")
                                                           .AndWhere("IsEnable", 1)
                                                           .AndWhere("Code", UsedType), true);
                string UsedTypeName = sys_codeModelB.Text;
                string DealCraft = context.Request["DealCraft"];//加工工艺

                // The DealCraft text feeds the solution name and the "*******" placeholder of the
                // template.
                sys_code sys_codeModelC = repository.GetModel(ParamQuery.Instance()
                                                           .Select("Code as value,Text as text")
                                                           .AndWhere("CodeType", "DealCraft")
                                                           .AndWhere("IsEnable", 1)
                                                           .AndWhere("Code", DealCraft), true);
                string DealCraftName = sys_codeModelC.Text;

                // Company followed by the craft text and a fixed suffix. For example, Company
                // "ABC" with craft text "X" gives "ABCX" plus the suffix.
                string WaterSolutionName = Company + DealCraftName + "解决方案";
                
                string Province = context.Request["Province"];
                // GetZoneText turns the region code into display text. The code and the text are
                // both stored for province and city.
                string ProvinceName = addressRepository.GetZoneText(Province);
                string City = context.Request["City"];
                string CityName = addressRepository.GetZoneText(City);

                // Expected as an array of groups. Each group has a value (the category "01", "02"
                // or "03") and a list of entries with name, value, code and text fields.
                string deviceList = context.Request["DeviceList"];
                dynamic devList = JsonConvert.DeserializeObject(deviceList);
                string DeviceCode = "";//设备类别
                int WaterPurifyingPlantNum = 0;//净水机数量
                string WaterPurifyingPlantCode = "";
                int ROAWater = 0;//厨房净水机冲洗水比
                string ROAWaterCode = "";
                int SoftWater = 0;//软水机Q值
                string SoftWaterCode = "";
                string DeviceCodeList = "";
                string WaterPurifyingPlant = "";//净水机型号
                string WaterPurifyingPlantName = "";//净水机名称
                string ROA = "";//厨房净水机型号
                string ROAName = "";//厨房净水机名称
                string SoftWaterDevice = "";//软水机型号
                string SoftWaterDeviceName = "";//软水机名称

                // For each group, num is the sum of the non-empty entry codes, and the lists are
                // comma-terminated. For example, two entries with codes "2" and "3" give num 5 and
                // DeviceCodeList "2,3,".
                foreach (var devItem in devList)
                {
                    int num = 0;
                    string memo = "";
                    string _memo = "";
                    // Reset per group so each category receives only its own codes. memo and _memo
                    // are declared inside the loop and start empty for each group.
                    DeviceCodeList = "";
                    DeviceCode = devItem.value;
                    foreach (var item in devItem.list)
                    {
                        string name = item.name;
                        string value = item.value;
                        string code = item.code;
                        string text = item.text;
                        if (!string.IsNullOrEmpty(code))
                        {
                            // int.Parse throws on a non-numeric code, which aborts the whole
                            // request through the outer catch.
                            num += int.Parse(code);
                            DeviceCodeList += code + ",";
                        }
                        // Names and values are appended under the same condition, so the two comma
                        // lists stay index-aligned.
                        if (!string.IsNullOrEmpty(name))
                        {
                            memo += name + ",";
                            _memo += value + ",";
                        }
                    }

                    // The group value chooses which set of fields receives the results. A later
                    // group with the same value overwrites an earlier one, and any other value is
                    // ignored.
                    if (!string.IsNullOrEmpty(DeviceCode))
                    {
                        if (DeviceCode == "01")
                        {
                            WaterPurifyingPlantNum = num;
                            WaterPurifyingPlantCode = DeviceCodeList;
                            WaterPurifyingPlant = _memo;
                            WaterPurifyingPlantName = memo;
                        }
                        if (DeviceCode == "02")
                        {
                            ROAWater = num;
                            ROAWaterCode = DeviceCodeList;
                            ROA = _memo;
                            ROAName = memo;
                        }
                       
                        if (DeviceCode == "03")
                        {
                            SoftWater = num;
                            SoftWaterCode = DeviceCodeList;
                            SoftWaterDevice = _memo;
                            SoftWaterDeviceName = memo;
                        }
                    }


                }

                string CupNumberText = "";
                // The cup number is optional. Its text stays empty when no code is sent or no
                // enabled row matches.
                string CuponumberCode = context.Request["CupNumber"]; //杯数 
                if (!string.IsNullOrEmpty(CuponumberCode))
            {
                sys_code modelCupNum = repository.GetModel(ParamQuery.Instance()
                                                    .Select("Code as value,Text as text")
                                                    .AndWhere("CodeType", "CupNumber")
                                                    .AndWhere("IsEnable", 1)
                                                    .AndWhere("Code", CuponumberCode), true);
                    if (modelCupNum!=null)
                    {
                        CupNumberText = modelCupNum.Text;
                    }
            }
            #region 产品列表
            // Each product carries UsedType, MaterialCode, Num, MaterialName, Pic, SalePrice,
            // Unit, Model and similar fields, plus an items array of cartridges.
            string ProductList = context.Request["ProductList"];
                dynamic proList = JsonConvert.DeserializeObject(ProductList);
                string MaterialCode = string.Empty;
                string MaterialUsedType = string.Empty;
                string MaterialName = string.Empty;
                int Num = 0;
                // Running grand total of SalePrice times Num over all priced products. It is
                // written into the total row at 375.
                decimal SoltionorderPrice = 0;
                string pic = string.Empty;//设备图片
                string UsedTypeList = string.Empty;//设备类别
                string Introduce = string.Empty;//产品介绍
                string ProductPriceText = string.Empty;//滤芯价格
                // A 1-based counter of products with a non-blank code. It numbers the headings in
                // both the introduction section and the cartridge section.
                int number = 0;
                // Opens the equipment table with its header row. Product rows are appended at 291,
                // and the total row and closing tags at 375.
                string s = " <table data-sort=\"sortDisabled\" align=\"center\"  style=\"border-collapse:collapse;page-break-inside: avoid\" width=\"100%\"><tbody><tr class=\"firstRow\" style=\"border:1px solid #000000;border-bottom:none;\"><td  valign=\"top\" style=\"border-left:none;word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:370px\"><p style=\"text-indent:0em;\" ><span style=\"font-size: 12px; text-align:center; font-family: 微软雅黑,宋体, SimSun;\">设备型号</span><br/></p></td><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:100px\" align=\"center\"><p style=\"text-indent: 0em;\" ><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\">单位</span></p></td><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:100px\" align=\"center\"><p style=\"text-indent:0em;\" ><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\">数量</span></p></td><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:150px\" align=\"center\"><p style=\"text-indent: 0em;\" ><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\">单价</span></p></td><td  valign=\"top\" style=\"word-break:break-all;text-align:center;flex:auto;width:230px\" align=\"center\"><p style=\"text-indent:0em;\" ><span style=\"font-size:12px;text-align:center; font-family:微软雅黑,宋体, SimSun;\">小计</span></p></td></tr>";
                List<sys_SolutionMaterial> sys_SolutionMaterialList = new List<Bralera.Web.Areas.Sys.Models.sys_SolutionMaterial>();
                sys_SolutionMaterialService sys_SolutionMaterialServices = new sys_SolutionMaterialService();
                foreach (var item in proList)
                {
                    MaterialUsedType = item.UsedType;
                    MaterialCode = item.MaterialCode;
                    Num = item.Num;
                    MaterialName = item.MaterialName;

                    // Reads the material master row for this code, limited to enabled and
                    // not-deleted rows. It runs before the blank-code check below.
                    ParamQuery queryParam1 = new ParamQuery();
                    queryParam1.Select("B.FactoryCode,B.IsEnable,B.LimitedTime,B.Pic,B.SalePrice,B.Model, B.MaterialName as Name " +
                       ",B.EquipmentType,B.MaterialType as Catagory ,B.UsedBrand as Brand,B.Unit,B.Introduce,B.InstructionsPic,B.Remark as Remarkstr,B.UsedType")
                        .From(" sms_material B ").AndWhere("B.IsEnable ", "true").AndWhere("B.Deleted ", "0").AndWhere("B.MaterialCode", item.MaterialCode);
                    dynamic product = new sms_productService().GetDynamic(queryParam1, true);
                    // Items whose code trims to empty are skipped entirely. They are not numbered,
                    // priced, introduced or saved.
                    if (!string.IsNullOrEmpty(MaterialCode.Trim()))
                    {
                        number = number + 1;
                        // An unknown material aborts the request with a 406 reply. Nothing has
                        // been inserted yet, because all inserts happen after the loop.
                        if (product == null)
                        {
                            APIUtility.AjaxFail("0", MaterialName + "无此产品数据，请确认！", HttpStatusCode.NotAcceptable, context);
                            return;
                        }
                        if (!string.IsNullOrEmpty(MaterialUsedType))
                        {
                            // Only items with one of these three UsedType codes reach the
                            // schematic. Their picture and type are appended together, even when
                            // Pic is empty, so index i in pic and UsedTypeList always refers to
                            // the same product.
                            if (MaterialUsedType == "2031040650" || MaterialUsedType == "2031040649" || MaterialUsedType == "2031040653")
                            {
                                pic += item.Pic + ",";
                                UsedTypeList += item.UsedType + ",";
                            }


                        }
                        int SalePriceInt = 0;
                        if (item.SalePrice != 0)
                        {
                            try
                            {
                                SalePriceInt = Convert.ToInt32(item.SalePrice);
                            }
                            catch (OverflowException)
                            {
                            }

                        }
                        // The saved row mixes request values (SalePrice, Pic, Unit, Model, Num)
                        // with database values (Remark, Introduce, and Price from the master
                        // SalePrice). Empty BillNo and BillModel mark it as a top-level product.
                        sys_SolutionMaterial model = new sys_SolutionMaterial();
                        model.SolutionMaterialID = sys_SolutionMaterialServices.GetSolutionMaterialID();
                        model.MaterialCode = item.MaterialCode;
                        model.MaterialName = item.MaterialName;
                        model.Remark = product.Remarkstr;
                        model.BillModel = "";
                        model.BillNo = "";
                        model.EquipmentType = item.EquipmentType;
                        model.InstructionsPic = item.InstructionsPic;
                        model.Introduce = product.Introduce;
                        model.LimitTime = "";
                        model.Pic = item.Pic;
                        model.SalePrice = item.SalePrice;
                        model.Price = product.SalePrice;
                        model.Unit = item.Unit;
                        model.MaterialType = item.MaterialType;
                        model.Model = item.Model;
                        model.UsedType = item.UsedType;
                        model.Num = item.Num;
                        sys_SolutionMaterialList.Add(model);
                        // Matching pictures are collected in item order, but the drawing reads
                        // only the first entry of each list.
                        if (isQianDaoGX || cSIsQianDaoGX)
                        {
                            if (!string.IsNullOrEmpty(MaterialUsedType) && MaterialUsedType == "2031040640")
                            {
                                if (!string.IsNullOrEmpty(model.Pic))
                                {
                                    CartridgePriceNew += model.Pic + ",";
                                }

                            }
                        }
                        if (isZiWaiXian || cSIsZiWaiXian)
                        {
                            if (!string.IsNullOrEmpty(MaterialUsedType) && MaterialUsedType == "2031040637")
                            {
                                if (!string.IsNullOrEmpty(model.Pic))
                                {
                                    ProductPriceNew += model.Pic + ",";
                                }

                            }
                        }
                        // Numbered heading such as "1、Model 介绍：". The model text is HTML-encoded,
                        // while the database Introduce appended next is inserted as stored HTML.
                        Introduce = "<span style=\"font-family:微软雅黑,宋体, SimSun;\"> &nbsp;</span > <p><br/></p><p> <span style=\"font-family:微软雅黑,宋体, SimSun;\">" + number + "、" + HttpUtility.HtmlEncode(model.Model) + " 介绍：</span ></p> <p><br/></p> ";
                        ProductstrNew = ProductstrNew + Introduce + product.Introduce + " <p><br/></p> ";
                        // Removes the configured HtmlImagePath prefix before /upload so image
                        // links become site-relative. It runs over the whole accumulated string on
                        // every pass.
                        ProductstrNew = ProductstrNew.Replace(ZConfig.GetOtherConfigString("HtmlImagePath") + "/upload", "/upload");
                        // Adds one table row with the encoded model and unit, the quantity, the
                        // unit price and the subtotal. For example, SalePrice 1200 and Num 2 give
                        // a subtotal of 2400.
                        s = s + " <tr style=\"border:1px solid #000000;border-bottom:none; \"><td  valign=\"top\" style=\"border-left:none;word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:370px\" align =\"center\" ><p style=\"text-indent:0em;\" ><span style=\"text-align:center;font-size:12px; font-family:微软雅黑,宋体,SimSun;\" >" + HttpUtility.HtmlEncode(model.Model) + " </span > </p></td ><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:100px\" align =\"center\"> <p style=\"text-indent: 0em;\" ><span style=\"text-align:center; font-size:12px; font-family:微软雅黑,宋体,SimSun;\" >" + HttpUtility.HtmlEncode(model.Unit) + " </span ><br /></p ></td ><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:100px\" align =\"center\"> <p style=\"text-indent:0em;\" ><span style=\"text-align:center; font-size:12px; font-family:微软雅黑,宋体;\" >" + model.Num + " </span ></p ></td ><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:150px\" align =\"center\" > <p style=\"text-indent:0em;\" ><span style=\"text-align:center; font-size:12px; font-family:微软雅黑,宋体;\">" + model.SalePrice + " </span ></p ></td><td  valign=\"top\" style=\"word-break:break-all;text-align:center;flex: auto;width:230px\" align =\"center\" > <p style=\"text-indent:0em;\" ><span style=\"text-align:center; font-size:12px; font-family:微软雅黑,宋体;\" >" + (model.SalePrice * model.Num) + " </span ></p></td></tr> ";
                        SoltionorderPrice += (model.SalePrice * model.Num);
                        // Products of UsedType "170" stop here. They appear in the introduction
                        // and the priced table and are saved, but they get no cartridge table.
                        if (!string.IsNullOrEmpty(model.UsedType) && model.UsedType == "170")
                        {
                            continue;
                        }
                        // Starts this product's cartridge block: a "(n)、Model：" heading and a
                        // table header whose last column is the expected life in days.
                        ProductPriceText = ProductPriceText + "<span style=\"font-family:微软雅黑,宋体, SimSun;\"> &nbsp;</span ><p> <span style=\"font-family:微软雅黑,宋体, SimSun;\">(" + number + ")、" + HttpUtility.HtmlEncode(model.Model) + "：</span ><p><br/></p></p> ";
                        ProductPriceText=ProductPriceText+ " <table data-sort=\"sortDisabled\" align=\"center\" style=\"border-collapse:collapse;page-break-inside: avoid\"  width=\"100%\"><tbody><tr class=\"firstRow\" style=\"word-break:break-all;border:1px solid #000000;text-align:center;flex: auto;border-bottom:none;\"><td  valign=\"top\" style=\"border-left:none;word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:370px\" align=\"center\"><p style=\"text-indent: 0em;\" ><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\">滤芯名称</span><br/></p></td><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:100px\" align=\"center\"><p style=\"text-indent:0em;\" ><span style=\"font-size: 12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\">单位</span></p></td><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:100px\" align=\"center\"><p style=\"text-indent: 0em;\" ><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\">数量</span></p></td><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:150px\" align=\"center\"><p style=\"text-indent:0em;\" ><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\">单价</span></p></td><td  valign=\"top\" style=\"word-break:break-all;text-align:center;flex:auto;width:230px\" align=\"center\"><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体,SimSun;\" >预计寿命(天)</span ></td></tr>";
                        string html = string.Empty;
                        string html1 = string.Empty;
                        if (!string.IsNullOrEmpty(MaterialCode))
                        {
                            foreach (var item1 in item.items)
                            {
                                string BillNo = item1.MaterialCode;
                                // Any sms_UniversalProduct row whose BillNo equals the cartridge
                                // code marks the JSON entry with HasUniversality "1".
                                List<sms_UniversalProduct> BList = new sms_UniversalProductService().GetModelList(ParamQuery.Instance().Select("RowId").AndWhere("BillNo", BillNo));
                                
                                if (BList.Count>0)
                                {
                                    item1.HasUniversality = "1";
                                }
                                // Each cartridge row is linked to its parent product through
                                // BillNo (the parent MaterialCode) and BillModel (the parent
                                // Model). This is how the two levels stay related once saved.
                                sys_SolutionMaterial model2 = new sys_SolutionMaterial();
                                model2.SolutionMaterialID = sys_SolutionMaterialServices.GetSolutionMaterialID();
                                model2.MaterialCode = item1.MaterialCode;
                                model2.MaterialName = item1.MaterialName;
                                model2.Remark = item1.Remark;
                                model2.BillModel = model.Model;
                                model2.BillNo = model.MaterialCode;
                                model2.EquipmentType = item1.EquipmentType;
                                model2.InstructionsPic = item1.InstructionsPic;
                                model2.Introduce = item1.Introduce;
                                model2.LimitTime = item1.LimitTime;
                                model2.Pic = item1.Pic;
                                model2.SalePrice = item1.SalePrice;
                                model2.Unit = item1.Unit;
                                model2.Price = item1.Price;
                                model2.MaterialType = item1.MaterialType;
                                model2.Model = item1.Model;
                                model2.UsedType = item1.UsedType;
                                model2.Num = item1.Num;
                                sys_SolutionMaterialList.Add(model2);
                                int CartridgeSalePriceInt = 0;
                                if (model2.SalePrice != 0)
                                {
                                    try
                                    {
                                        CartridgeSalePriceInt = Convert.ToInt32(model2.SalePrice);
                                    }
                                    catch (OverflowException)
                                    {
                                    }
                                }
                                // An empty or whitespace life prints as 0. An overflow also leaves
                                // 0. A non-numeric value throws FormatException, which is not
                                // caught here and ends in the outer catch.
                                int LimitTimeInt = 0;
                                if (!string.IsNullOrWhiteSpace(model2.LimitTime))
                                {
                                    try
                                    {
                                        LimitTimeInt = Convert.ToInt32(model2.LimitTime);
                                    }
                                    catch (OverflowException)
                                    {
                                    }
                                }
                                // Cartridge row with the encoded name and unit, the quantity, the
                                // unit price and the life rendered as N followed by "以内".
                                html1 = html1 + "<tr style=\"word-break:break-all;border:1px solid #000000;text-align:center;flex: auto;border-bottom:none;\"><td  valign=\"top\" style=\"border-left:none;word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:370px\" align =\"center\" ><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体,SimSun;\" >" + HttpUtility.HtmlEncode(model2.MaterialName) + " </span ></td ><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:100px\" align =\"center\"><span style=\"font-size: 12px; text-align:center; font-family:微软雅黑,宋体,SimSun;\" >" + HttpUtility.HtmlEncode(model2.Unit) + " </span ></td ><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:100px\" align =\"center\"><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\" >" + model2.Num + " </span ></td ><td  valign=\"top\" style=\"word-break:break-all;border-right:1px solid #000000;text-align:center;flex:auto;width:150px\" align =\"center\"><span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体, SimSun;\"> " + model2.SalePrice + " </span ></td ><td  valign=\"top\" style=\"word-break:break-all;text-align:center;flex:auto;width:230px\" align=\"center\" > <span style=\"font-size:12px; text-align:center; font-family:微软雅黑,宋体,SimSun; \" >" + LimitTimeInt + "以内</span > </td></tr>";

                            }
                        }
                        // The cartridge rows come first, then a footer row spanning all five
                        // columns with a fixed tax, freight and on-site service fee note. That row
                        // also closes this product's table.
                        ProductPriceText = ProductPriceText + html1;
                        ProductPriceText = ProductPriceText + "<tr style=\"word-break:break-all;border:1px solid #000000;text-align:center;flex: auto;\"><td  valign=\"top\" rowspan=\"1\" colspan=\"5\" style =\"word-break:break-all;border-left:none;text-align:center;width:100%\" align=\"center\" ><span style=\"font-size:12px; text-align:center; font-family: 微软雅黑,宋体;\"> 备注：此价含税、含运费、如需上门，如需上门收取服务费 </span><span style =\"font-size:12px;font-family:&quot;Times New Roman&quot; text-align:-webkit-center;\" >150</span><span style =\"font-size:12px; text-align:-webkit-center; font-family: 微软雅黑,宋体;\">元</span><span style =\"font-size:12px;font-family:&quot;Times New Roman&quot;text-align:-webkit-center;\" >/</span ><span style =\"font-size:12px; text-align:-webkit-center; font-family:微软雅黑,宋体;\" > 次。（可自行更换）</span ></td> </tr></tbody></table> <p><br/></p>";

                    }
                }
                #endregion
                // Selects the enabled SolutionType code whose Value is 1002. Its value and text
                // are stored with the solution.
                sys_code sys_code = repository.GetModel(ParamQuery.Instance()
                                                        .Select("Code as value,Text as text")
                                                        .AndWhere("CodeType", "SolutionType")
                                                        .AndWhere("IsEnable", 1)
                                                        .AndWhere("Value", "1002"), true);
                string SolutionType = sys_code.Value;
                string SolutionTypeName = sys_code.Text;
                sys_userService sys_userService = new sys_userService();
                // The current user is found by mobile number equal to WorkerCode. The name, mobile
                // and email fill the contact placeholders.
                var UserModel = sys_userService.GetModel(ParamQuery.Instance().Select("UserName,UserMobile,Email").AndWhere("UserMobile", user.WorkerCode), true);
                #region 总计

                // Appends the grand total row and a warranty note row, then closes the equipment
                // table. The 75.8% span covers the first four columns and 24.2% covers the
                // subtotal column.
                s = s + "<tr style=\"border:1px solid #000000;border-bottom:none;\"><td  valign=\"top\" rowspan=\"1\" colspan=\"4\" style=\"border-left:none;word-break:break-all;border-right:1px solid #000000;text-align:center;flex: auto;width:75.8%\" align=\"center\" ><p style=\"text-indent:0em;\" ><span style=\"text-align:center; font-size:12px; font-family:微软雅黑,宋体;\" >总计</span ></p></td ><td  valign=\"top\" style=\"word-break:break-all;text-align:center;box-sizing:border-box;flex: auto;width:24.2%\" align =\"center\" > <p style=\"text-indent:0em;\" ><span style=\"text-align:center; font-size:12px; font-family:微软雅黑,宋体;\" >" + SoltionorderPrice + "</span ></p ></td ></tr><tr style=\"border:1px solid #000000;\"><td  valign=\"top\" rowspan=\"1\" colspan=\"5\" style=\"border-left:none;word-break:break-all;text-align:center;width:100%\" align=\"center\"><span style=\"font-family:微软雅黑,宋体; font-size:12px; text-align:center;\"> 备注：此价含税、含运费、含安装，质保一年，滤芯除外。</span></td></tr></tbody></table> <p><br/></p>";
                #endregion
                #region Image
                string xml = string.Empty;
                // Every failure while drawing, downloading or saving is swallowed. LOGPath then
                // stays empty, and the $FlowChart$ image gets an empty src.
                try
                {
                    string picPath = pic;
                    string filePath = string.Empty;
                    // Each comma list ends with a comma, so Split yields a trailing empty element.
                    // For example, "A,B," becomes ["A","B",""] with length 3, and the layout
                    // thresholds below count that extra element.
                    string[] cList = WaterPurifyingPlantName.Split(',');
                    string[] rList = ROAName.Split(',');
                    string[] sList = SoftWaterDeviceName.Split(',');
                    string[] picPathList = picPath.Split(',');
                    string[] usedTypeList = UsedTypeList.Split(',');
                    string[] cartridgePathList = CartridgePriceNew.Split(',');
                    string[] ultravioletPathList = ProductPriceNew.Split(',');

                    string tip = "管线饮水机";
                    string tip2 = "紫外线杀菌器";

                    // Fixed 1200×1200 canvas. height is later reused as the y position of the
                    // dispenser label at 544, which does not resize the bitmap.
                    int with = 1200;

                    int height = 1200;


                    Bitmap map = new Bitmap(with, height);
                    Graphics g = Graphics.FromImage(map);
                    // With no picture entries, nothing is drawn, not even the white background,
                    // yet the PNG is still saved below.
                    if (!string.IsNullOrEmpty(picPath))
                    {

                        int strWidth = 20;

                        // The starting y depends on the picture list length, trailing empty entry
                        // included. Length 2 (one device) gives 480, length 3 gives 280, and
                        // anything else gives 30. Each drawn device then moves down 400 at 720, so
                        // two devices sit at 280 and 680.
                        int hight = 480;
                        if (picPathList.Length == 2)
                        {
                            hight = 480;
                        }
                        else if (picPathList.Length == 3)
                        {
                            hight = 280;
                        }
                        else
                        {
                            hight = 30;
                        }
                        float byteOrd = 18;

                        float pixelSize = filePath.Length * (byteOrd + 1);

                        float picSize = filePath.Length * (byteOrd + 3);

                        float wordSpace = byteOrd + 1;//文字行间距 

                        RectangleF PicRect = new RectangleF(strWidth, hight, 400f, 40f);//( 文字距左边距离，文字距离上边距离 ，竖向大小 ) 

                        Font fontPic = new Font("Microsoft YaHei", byteOrd, System.Drawing.FontStyle.Regular);
                        Color c = Color.FromArgb(0, 0, 0);
                        Brush redFont = new SolidBrush(c);
                        Brush whiteFont = new SolidBrush(Color.White);
                        // Paints the background white before any boxes or lines are drawn.
                        g.FillRectangle(whiteFont, 0, 0, with, height);
                        //边框箭头
                        System.Drawing.Drawing2D.AdjustableArrowCap AdjAC = new System.Drawing.Drawing2D.AdjustableArrowCap(6F, 6F, true);
                        // pen ends in the filled 6×6 arrow cap for flow arrows, and pen1 draws
                        // plain 4-pixel lines. Both are black.
                        System.Drawing.Pen pen = new System.Drawing.Pen(Color.Black, 4);
                        pen.CustomEndCap = AdjAC;

                        System.Drawing.Pen pen1 = new System.Drawing.Pen(Color.Black, 4);
                        // Walks the parallel type and picture lists by the same index. The empty
                        // trailing entry is skipped, so only real devices advance the row.
                        for (int i = 0; i < usedTypeList.Length; i++)
                        {

                            if (!string.IsNullOrEmpty(usedTypeList[i]))
                            {
                                filePath = "市政自来水";
                                System.Drawing.Pen myPen = new System.Drawing.Pen(System.Drawing.Brushes.Black);
                                // Draws the vertical source-water label in a 45×140 box at the
                                // left of the row.
                                g.DrawRectangle(pen1, new Rectangle(strWidth - 5, hight + 90, 45, 140));
                                g.DrawString(filePath, fontPic, Brushes.Black, strWidth, hight + 95, new StringFormat(StringFormatFlags.DirectionVertical));
                                if (!string.IsNullOrEmpty(picPath))
                                {
                                    // The device picture is drawn 300×300 at x 400. This URL is
                                    // passed to DownloadImage unchanged, while the UV and CS
                                    // pre-filter paths first rewrite "/Upload" to the
                                    // WaterSolutionImg base.
                                    var sPath = picPathList[i];
                                    if (!string.IsNullOrEmpty(sPath))
                                    {
                                        string songUr = sPath;

                                        //// 从Internet上的图片地址获取图片类型的实例

                                        byte[] bytes = DownloadImage(songUr);

                                        MemoryStream mStream = new MemoryStream(bytes);



                                        System.Drawing.Image link_image = System.Drawing.Image.FromStream(mStream);

                                        Bitmap bitmap = new Bitmap(link_image, 300, 300);
                                        g.DrawImage(link_image, new Rectangle(400, hight, 300, 300), 0, 0, link_image.Width, link_image.Height, GraphicsUnit.Pixel);//设置图片大小
                                    }
                                }

                                // y of the first output label, starting 10 above the row top. The
                                // 3–5 label case below moves it to row top + 20.
                                int strWdith2 = hight - 10;
                                var sType1 = usedTypeList[i];
                                // This branch uses the unprefixed flags and the group "01" names.
                                // The 2031040649 branch uses the CS flags and the group "02"
                                // names. The 2031040653 branch uses the group "03" names and has
                                // no optional parts.
                                if (!string.IsNullOrEmpty(sType1) && sType1 == "2031040650")
                                {

                                    // With the flag set and a pre-filter picture available, the
                                    // feed arrow is split around a 100×200 picture at x 190.
                                    // Otherwise a single arrow runs from x 100 to x 400.
                                    if (isQianDaoGX)
                                    {
                                        if (!string.IsNullOrEmpty(CartridgePriceNew))
                                        {
                                            var jspPicPath1 = cartridgePathList[0];
                                            if (!string.IsNullOrEmpty(jspPicPath1))
                                            {
                                                string songUr1 = jspPicPath1;

                                                //// 从Internet上的图片地址获取图片类型的实例

                                                byte[] bytes = DownloadImage(songUr1);

                                                MemoryStream mStream = new MemoryStream(bytes);

                                                System.Drawing.Image link_image = System.Drawing.Image.FromStream(mStream);

                                                Bitmap bitmap = new Bitmap(link_image, 100, 200);
                                                g.DrawImage(link_image, new Rectangle(190, hight + 50, 100, 200), 0, 0, link_image.Width, link_image.Height, GraphicsUnit.Pixel);//设置图片大小
                                                g.DrawLine(pen, new Point(100, hight + 150), new Point(190, hight + 150));
                                                g.DrawLine(pen, new Point(300, hight + 150), new Point(400, hight + 150));

                                            }
                                        }
                                    }
                                    else
                                    { g.DrawLine(pen, new Point(100, hight + 150), new Point(400, hight + 150)); }
                                    int downSet = 0;//往下偏移量

                                    // Label spacing depends on the list length, trailing empty
                                    // entry included. "A," (length 2) gives 100 px. "A,B,C,"
                                    // (length 4) starts at row top + 20 with 80 px. Six or more
                                    // entries give 60 px.
                                    if (cList.Length <= 2)
                                    {
                                        downSet = 100;
                                    }
                                    else if (cList.Length > 2 && cList.Length <= 5)
                                    {
                                        strWdith2 = hight + 20;
                                        downSet = 80;
                                    }
                                    else
                                    {
                                        downSet = 60;
                                    }
                                    if (!string.IsNullOrEmpty(WaterPurifyingPlantName))
                                    {
                                        // For row top 480 and three names, the labels land at y
                                        // 500, 580 and 660. Each gets a box at x 995, a vertical
                                        // connector on x 950 from the pipe centre (row top + 150),
                                        // and an arrow into the box.
                                        for (int j = 0; j < cList.Length; j++)
                                        {
                                            if (!string.IsNullOrEmpty(cList[j].ToString()))
                                            {
                                                g.DrawRectangle(pen1, new Rectangle(995, strWdith2 - 5, 150, 40));
                                                g.DrawString(cList[j].ToString(), fontPic, Brushes.Black, 1000, strWdith2);

                                                // With UV on, the 700–950 segment is left out
                                                // because the UV block at 571–572 draws the pipe
                                                // around its picture instead.
                                                if (isZiWaiXian)
                                                {
                                                }
                                                else
                                                {
                                                    g.DrawLine(pen1, new Point(700, hight + 150), new Point(950, hight + 150));

                                                }
                                                g.DrawLine(pen1, new Point(950, hight + 150), new Point(950, strWdith2 + 10));
                                                g.DrawLine(pen, new Point(950, strWdith2 + 10), new Point(995, strWdith2 + 10));
                                            }
                                            // Advances on every index, the empty trailing one
                                            // included. After "A,B,C," starting at 500, it ends at
                                            // 820.
                                            strWdith2 += downSet;

                                        }
                                    }
                                    // The dispenser label goes 60 above the final y. In the
                                    // example above it lands at 820 − 60 = 760, which is 100 below
                                    // the last name.
                                    if (isGXJ)
                                    {
                                        height = strWdith2 - 60;
                                        g.DrawRectangle(pen1, new Rectangle(995, height - 5, 150, 40));
                                        g.DrawString(tip, fontPic, Brushes.Black, 1000, height);
                                        g.DrawLine(pen1, new Point(900, hight + 150), new Point(950, hight + 150));
                                        g.DrawLine(pen1, new Point(950, hight + 150), new Point(950, height + 10));
                                        g.DrawLine(pen, new Point(950, height + 10), new Point(995, height + 10));
                                    }
                                    // The UV picture is rotated 270 degrees and drawn 150×300 at x
                                    // 750, with pipe segments on either side.
                                    if (isZiWaiXian)
                                    {
                                        if (!string.IsNullOrEmpty(ProductPriceNew))
                                        {
                                            var jspPicPath = ultravioletPathList[0];
                                            if (!string.IsNullOrEmpty(jspPicPath))

                                            {
                                                // The stored path is rebased onto the configured
                                                // WaterSolutionImg URL so DownloadImage sees an
                                                // absolute URL on an allowed host.
                                                jspPicPath = jspPicPath.Replace("/Upload", ZConfig.GetOtherConfigString("WaterSolutionImg"));
                                                string picFull = jspPicPath;

                                                byte[] bytes = DownloadImage(picFull);

                                                MemoryStream mStream = new MemoryStream(bytes);

                                                System.Drawing.Image link_image = System.Drawing.Image.FromStream(mStream);
                                                link_image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                                Bitmap bitmap = new Bitmap(link_image, 200, 300);
                                                g.DrawImage(link_image, new Rectangle(750, hight, 150, 300), 0, 0, link_image.Width, link_image.Height, GraphicsUnit.Pixel);//设置图片大小

                                                g.DrawLine(pen, new Point(700, hight + 150), new Point(750, hight + 150));
                                                g.DrawLine(pen1, new Point(900, hight + 150), new Point(950, hight + 150));
                                            }
                                        }
                                    }
                                }

                                if (!string.IsNullOrEmpty(sType1) && sType1 == "2031040649")
                                {

                                    // Same layout as the unprefixed branch, but it is driven by
                                    // the CS flags and this prefilter path is rebased before
                                    // downloading.
                                    if (cSIsQianDaoGX)
                                    {
                                        if (!string.IsNullOrEmpty(CartridgePriceNew))
                                        {
                                            var jspPicPath1 = cartridgePathList[0];
                                            if (!string.IsNullOrEmpty(jspPicPath1))
                                            {
                                                jspPicPath1 = jspPicPath1.Replace("/Upload", ZConfig.GetOtherConfigString("WaterSolutionImg"));
                                                string songUr1 = jspPicPath1;

                                                //// 从Internet上的图片地址获取图片类型的实例

                                                byte[] bytes = DownloadImage(songUr1);

                                                MemoryStream mStream = new MemoryStream(bytes);

                                                System.Drawing.Image link_image = System.Drawing.Image.FromStream(mStream);

                                                Bitmap bitmap = new Bitmap(link_image, 100, 200);
                                                g.DrawImage(link_image, new Rectangle(190, hight + 50, 100, 200), 0, 0, link_image.Width, link_image.Height, GraphicsUnit.Pixel);//设置图片大小
                                                g.DrawLine(pen, new Point(100, hight + 150), new Point(190, hight + 150));
                                                g.DrawLine(pen, new Point(300, hight + 150), new Point(400, hight + 150));

                                            }
                                        }
                                    }
                                    else
                                    { g.DrawLine(pen, new Point(100, hight + 150), new Point(400, hight + 150)); }
                                    int downSet = 0;//往下偏移量

                                    // The spacing thresholds match those at 505 but count the
                                    // group "02" name list.
                                    if (rList.Length <= 2)
                                    {
                                        downSet = 100;
                                    }
                                    else if (rList.Length > 2 && rList.Length <= 5)
                                    {
                                        strWdith2 = hight + 20;
                                        downSet = 80;
                                    }
                                    else
                                    {
                                        downSet = 60;
                                    }
                                    if (!string.IsNullOrEmpty(ROAName))
                                    {
                                        for (int j = 0; j < rList.Length; j++)
                                        {
                                            if (!string.IsNullOrEmpty(rList[j].ToString()))
                                            {
                                                g.DrawRectangle(pen1, new Rectangle(995, strWdith2 - 5, 150, 40));
                                                g.DrawString(rList[j].ToString(), fontPic, Brushes.Black, 1000, strWdith2);
                                                if (cSIsZiWaiXian)
                                                {

                                                }
                                                else
                                                {
                                                    g.DrawLine(pen1, new Point(700, hight + 150), new Point(950, hight + 150));

                                                }

                                                g.DrawLine(pen1, new Point(950, hight + 150), new Point(950, strWdith2 + 10));
                                                g.DrawLine(pen, new Point(950, strWdith2 + 10), new Point(995, strWdith2 + 10));
                                            }
                                            strWdith2 += downSet;

                                        }
                                    }
                                    if (cSIsGXJ)
                                    {
                                        height = strWdith2 - 60;
                                        g.DrawRectangle(pen1, new Rectangle(995, height - 5, 150, 40));
                                        g.DrawString(tip, fontPic, Brushes.Black, 1000, height);
                                        g.DrawLine(pen1, new Point(900, hight + 150), new Point(950, hight + 150));
                                        g.DrawLine(pen1, new Point(950, hight + 150), new Point(950, height + 10));
                                        g.DrawLine(pen, new Point(950, height + 10), new Point(995, height + 10));
                                    }
                                    if (cSIsZiWaiXian)
                                    {
                                        if (!string.IsNullOrEmpty(ProductPriceNew))
                                        {
                                            var jspPicPath = ultravioletPathList[0];
                                            if (!string.IsNullOrEmpty(jspPicPath))

                                            {
                                                jspPicPath = jspPicPath.Replace("/Upload", ZConfig.GetOtherConfigString("WaterSolutionImg"));
                                                string picFull = jspPicPath;

                                                byte[] bytes = DownloadImage(picFull);

                                                MemoryStream mStream = new MemoryStream(bytes);

                                                System.Drawing.Image link_image = System.Drawing.Image.FromStream(mStream);
                                                link_image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                                Bitmap bitmap = new Bitmap(link_image, 200, 300);
                                                g.DrawImage(link_image, new Rectangle(750, hight, 150, 300), 0, 0, link_image.Width, link_image.Height, GraphicsUnit.Pixel);//设置图片大小

                                                g.DrawLine(pen, new Point(700, hight + 150), new Point(750, hight + 150));
                                                g.DrawLine(pen1, new Point(900, hight + 150), new Point(950, hight + 150));
                                            }
                                        }
                                    }
                                }
                                // The soft-water branch always draws one straight feed arrow. Its
                                // label connectors branch at x 900 rather than 950.
                                if (!string.IsNullOrEmpty(sType1) && sType1 == "2031040653")
                                {

                                    g.DrawLine(pen, new Point(100, hight + 150), new Point(400, hight + 150));
                                    int downSet = 0;//往下偏移量

                                    if (sList.Length <= 2)
                                    {
                                        downSet = 100;
                                    }
                                    else if (sList.Length > 2 && sList.Length <= 5)
                                    {
                                        strWdith2 = hight + 20;
                                        downSet = 80;
                                    }
                                    else
                                    {
                                        downSet = 60;
                                    }
                                    if (!string.IsNullOrEmpty(SoftWaterDeviceName))
                                    {
                                        for (int j = 0; j < sList.Length; j++)
                                        {
                                            if (!string.IsNullOrEmpty(sList[j].ToString()))
                                            {
                                                g.DrawRectangle(pen1, new Rectangle(995, strWdith2 - 5, 150, 40));
                                                g.DrawString(sList[j].ToString(), fontPic, Brushes.Black, 1000, strWdith2);
                                                g.DrawLine(pen1, new Point(700, hight + 150), new Point(900, hight + 150));
                                                g.DrawLine(pen1, new Point(900, hight + 150), new Point(900, strWdith2 + 10));
                                                g.DrawLine(pen, new Point(900, strWdith2 + 10), new Point(995, strWdith2 + 10));
                                            }
                                            strWdith2 += downSet;

                                        }
                                    }
                                }
                                // Each drawn device occupies a 400-pixel band.
                                hight = hight + 400;
                            }


                        }
                    }

                    // App-relative folder named by today's date in yyyyMMdd form. MapPath is
                    // applied because the literal starts with ~, and the folder is created on
                    // first use.
                    string filepath = "~/upHT/image/" + DateTime.Now.ToString("yyyyMMdd") + "/";
                    string mp = filepath.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(filepath) : filepath;
                    if (!Directory.Exists(mp))
                    {
                        Directory.CreateDirectory(mp);
                    }
                    // A GUID in N format (32 hex digits) names the file, so concurrent requests
                    // write separate PNGs.
                    string picName = Guid.NewGuid().ToString("N") + ".png";
                    // The public URL replaces ~ with the configured ImagePath base, while the file
                    // itself is written to the mapped disk path.
                    LOGPath = filepath.Replace("~", ZConfig.GetOtherConfigString("ImagePath")) + picName; //显示的图片路径
                    map.Save(mp + picName, System.Drawing.Imaging.ImageFormat.Png);

                }
                catch (Exception)
                {

                }


                xml = " <img src=\"" + LOGPath + "\" title =\"image.png\" alt =\"image.png\" width=\"600\" height=\"600\"/> ";
                #endregion
                #region 流程图
                string LOG = string.Empty;
                string ProvideWaterType = string.Empty;
                string ProvideWaterTypeName = string.Empty;
                sys_WaterDispenserProgramService sys_WaterDispenserProgramServices = new sys_WaterDispenserProgramService();
                // Takes the passed-audit water dispenser program for the parent type. It supplies
                // the provide-water type columns and the PicLog picture list.
                sys_WaterDispenserProgram model1 = sys_WaterDispenserProgramServices.GetModel(ParamQuery.Instance().Select("ProvideWaterType,ProvideWaterTypeName,PicLog").AndWhere("WaterParentType", WaterParentType).AndWhere("AuditState", "passed"), true);
                if (model1 != null)
                {
                    LOG = model1.PicLog;
                    ProvideWaterType = model1.ProvideWaterType;
                    ProvideWaterTypeName = model1.ProvideWaterTypeName;
                }
                if (!string.IsNullOrEmpty(LOG))
                {
                    // PicLog is '|'-separated, and the last non-empty entry wins, rewritten from
                    // ../../Upload to /upload. For example, "a.png|b.png|" yields "b.png". With no
                    // entries, the src stays empty.
                    string[] logImg = LOG.Split('|');
                    for (int i = 0; i < logImg.Length; i++)
                    {
                        if (logImg[i] == "")
                        {
                            continue;
                        }
                        LOG = logImg[i].Replace("../../Upload", "/upload");
                    }

                }
                FlowChartPath = " <img src=\"" + LOG + "\" title =\"image.png\" alt =\"image.png\" width=\"600\" height=\"600\"/> ";
                // Replaces the editor's page-break marker with an hr that forces a page break in
                // print.
                string PageBreaks = " <hr clear=all style=\"page-break-before:always;border-bottom: 1px solid black\">";

                #endregion
                // Placeholders are filled only when the template has content. Otherwise an empty
                // Solution is stored.
                if (!string.IsNullOrEmpty(Solution))
                {
                    // The company is HTML-encoded here, while the craft text, contact fields and
                    // generated fragments are inserted as they are.
                    Solution = Solution.Replace("*******", HttpUtility.HtmlEncode(Company) + DealCraftName);
                    Solution = Solution.Replace("$htmlorganize$", organizeName);
                    Solution = Solution.Replace("$htmlname$", UserModel.UserName);
                    Solution = Solution.Replace("$htmlph$", UserModel.UserMobile);
                    Solution = Solution.Replace("$htmlemail$", UserModel.Email);
                    Solution = Solution.Replace("$productstr$", ProductstrNew);
                    Solution = Solution.Replace("$InstructionsPic$", InstructionsPicNew);
                    Solution = Solution.Replace("$ProductPrice$", s);
                    Solution = Solution.Replace("$CartridgePrice$", ProductPriceText);
                    Solution = Solution.Replace("$FlowChart$", xml);
                    Solution = Solution.Replace("$LOG$", FlowChartPath);
                    Solution = Solution.Replace("_ueditor_page_break_tag_", PageBreaks);
                    Solution = Solution.Replace("$Datetime$", DateTime.Now.ToString("yyyy-MM-dd"));
                }
                // The company check comes after the schematic PNG has been saved but before any
                // database write.
                if (string.IsNullOrEmpty(Company))
                {
                    APIUtility.AjaxFail("0", "公司名称未录入，请重新输入！", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                sys_WaterSolutionService sys_WaterSolutionService = new sys_WaterSolutionService();
                // The new ID is fetched first so the material rows and the solution row share it.
                string WaterSolutionID = sys_WaterSolutionService.GetWaterSolutionID();
                if (sys_SolutionMaterialList.Count > 0)
                {
                    // Product and cartridge rows are written before the solution record.
                    sys_SolutionMaterialServices.InsertList(sys_SolutionMaterialList, WaterSolutionID);
                }
                // The "Num", "Water" and SoftWater columns receive the comma code lists. The
                // matching Text columns receive the summed numbers, for example "2,3," and "5".
                int Solutionitems = sys_WaterSolutionService
                                                    .Insert(ParamInsert.Instance()
                                                    .Column("WaterSolutionID", WaterSolutionID)
                                                    .Column("WaterSolutionName", WaterSolutionName)
                                                    .Column("Company", Company)
                                                    .Column("WaterParentType", WaterParentType)
                                                    .Column("WaterParentTypeName", WaterParentTypeName)
                                                    .Column("UsedType", UsedType)
                                                    .Column("UsedTypeName", UsedTypeName)
                                                    .Column("DealCraft", DealCraft)
                                                    .Column("DealCraftName", DealCraftName)
                                                    .Column("ProvideWaterType", ProvideWaterType)
                                                    .Column("ProvideWaterTypeName", ProvideWaterTypeName)
                                                    .Column("Province", Province)
                                                    .Column("ProvinceName", ProvinceName)
                                                    .Column("City", City)
                                                    .Column("CityName", CityName)
                                                    .Column("WaterPurifyingPlant", WaterPurifyingPlant)
                                                    .Column("WaterPurifyingPlantName", WaterPurifyingPlantName)
                                                    .Column("WaterPurifyingPlantNum", WaterPurifyingPlantCode)
                                                    .Column("WaterPurifyingPlantNumText", WaterPurifyingPlantNum.ToString())
                                                    .Column("ROA", ROA)
                                                    .Column("ROAName", ROAName)
                                                    .Column("ROAWater", ROAWaterCode)
                                                    .Column("ROAWaterText", ROAWater.ToString())
                                                    .Column("SoftWaterDevice", SoftWaterDevice)
                                                    .Column("SoftWaterDeviceName", SoftWaterDeviceName)
                                                    .Column("SoftWater", SoftWaterCode)
                                                    .Column("SoftWaterText", SoftWater.ToString())
                                                    .Column("CupNumber", CuponumberCode)
                                                    .Column("CupNumberText", CupNumberText)
                                                    .Column("Solution", Solution)
                                                    .Column("IsQianDaoGX", isQianDaoGX)
                                                    .Column("IsZiWaiXian", isZiWaiXian)
                                                    .Column("IsGXJ", isGXJ)
                                                    .Column("CSIsQianDaoGX", cSIsQianDaoGX)
                                                    .Column("CSIsZiWaiXian", cSIsZiWaiXian)
                                                    .Column("CSIsGXJ", cSIsGXJ)
                                                    .Column("SolutionType", SolutionType)
                                                    .Column("SolutionTypeName", SolutionTypeName)
                                                    .Column("TelPhone", user?.WorkerCode??"")
                                                    );
                // Zero affected rows ends the request with a failure reply.
                if (Solutionitems == 0)
                {
                    APIUtility.AjaxFail("0", "方案生成失败！", HttpStatusCode.NotAcceptable, context);
                    return;
                }

                if (Solutionitems == 1)
                {
                    // Reads back the inserted solution's ID, name and EmployeesID and returns them
                    // as the success payload.
                    List<sys_WaterSolution> sys_WaterSolutionList = new sys_WaterSolutionService().GetModelList(ParamQuery.Instance().Select("WaterSolutionID,WaterSolutionName,EmployeesID").AndWhere("WaterSolutionID", WaterSolutionID));
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(sys_WaterSolutionList), "操作成功", context);
                    return;
                }
    }
            catch (Exception ex)
            {

                // The full exception text, stack trace included, is returned to the caller with
                // status 501.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }

}

        /// <summary>
        /// 下载图片（仅限系统配置的图片站点）
        /// </summary>
        private static byte[] DownloadImage(string url)
        {
            // Accepts only absolute http or https URLs whose host passes IsImageHost. Anything
            // else throws ArgumentException, which the drawing try block swallows.
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                || !IsImageHost(uri))
            {
                throw new ArgumentException("图片地址无效", "url");
            }
            // The WebClient is disposed after each download. Network errors surface as exceptions
            // to the caller.
            using (WebClient wClient = new WebClient())
            {
                return wClient.DownloadData(uri);
            }
        }

        /// <summary>
        /// Compares only the host (case-insensitive) and the port against each configured base URL.
        /// The path is not checked, and an omitted port means the scheme default, 80 or 443.
        /// </summary>
        private static bool IsImageHost(Uri uri)
        {
            foreach (string key in new[] { "ImagePath", "WaterSolutionImg", "HtmlImagePath" })
            {
                Uri baseUri;
                // A configuration value that is not an absolute URI fails TryCreate and simply
                // matches nothing.
                if (Uri.TryCreate(ZConfig.GetOtherConfigString(key), UriKind.Absolute, out baseUri)
                    && string.Equals(baseUri.Host, uri.Host, StringComparison.OrdinalIgnoreCase)
                    && baseUri.Port == uri.Port)
                {
                    return true;
                }
            }
            // Reached when none of the three configured bases share the host and port, so the
            // download is refused.
            return false;
        }
    }
}
