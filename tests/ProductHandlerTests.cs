/*
 * Tests the product handler against a seeded database: catalogue browsing, product master data,
 * materials and services on a work order, package pricing under an instant rebate, stock checks,
 * sales without a work order, and stock and requisition lists. The constructor clears the tables,
 * signs in one technician bound to point P401 and seeds codes, four materials, bills of material,
 * a package, service and plain products, one work order owned by the technician, a van warehouse
 * holding 5 of M-F1, and rebate rule RN1. Get and Post add the api name and the sign-in token to
 * every request, and results are checked through direct SQL queries.
 */
using System;
using System.Linq;
using System.Web;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Shares the serial db collection, since the constructor wipes tables other test classes use
    /// too.
    /// </summary>
    [Collection("db")]
    public class ProductHandlerTests
    {
        /// <summary>
        /// The technician's user code is used for sign-in, as WorkerID on orders, in the warehouse
        /// mapping and in stock history.
        /// </summary>
        private const string Worker = "13900000401";
        private readonly string token;

        public ProductHandlerTests()
        {
            Harness.Clear("sys_organize", "sys_code", "sms_material", "sms_productGoods", "sms_PackageGoods", "sms_product", "sms_WorkOrder",
                "sms_WorkOrderMaterials", "sms_WorkOrderMaterialsTemp", "sms_WorkOrderProducts", "sms_WorkOrderProduct", "sms_WorkerPackageGoods",
                "sms_TempPackageText", "sms_TempPackageTextBrand", "psi_demolitionRules", "Psi_DemolitionRulesBrandMap", "Psi_DemolitionRulesRepairTypeMap",
                "sys_warehouse", "sys_userWarehouseMap", "wsi_warehouseStock", "wsi_warehouseStockHistory", "wsi_salesOut", "wsi_salesOutGoods",
                "psi_salesOrder", "sms_consumerProduct", "sys_user");
            // Signing in happens after sys_user is cleared, so each test instance holds a token
            // for a freshly created user.
            token = Harness.SignIn(Worker, "P401");
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,ManageBrandName) values ('P401','Point','B1')");
            // B1 is scoped to P401; 618 and 619 are top-level types (null and empty parent); T1 is
            // a child of 618 with text RO.
            Harness.Exec(@"insert into sys_code (Code,CodeType,Text,Value,ParentCode,Seq,IsEnable,OrganizeCode) values
('B1','UsedBrand','Aqua','Aqua',null,1,1,'P401'),('618','EquipmentType','Device','618',null,1,1,null),
('619','EquipmentType','Part','619','',2,1,null),('T1','EquipmentType','RO','T1','618',3,1,null)");
            // Prices 1000, 300, 20 and 30 feed the money checks; only M-F2 has brand B2, which
            // keeps it outside the rebate for brand B1.
            Material("M-DEV", "Purifier", "RO-1", "618", "B1", 1000m);
            Material("M-PK", "Filter year", "PK", "732", "B1", 300m);
            Material("M-F1", "PP filter", "PP", "619", "B1", 20m);
            Material("M-F2", "CB filter", "CB", "619", "B2", 30m);
            // Device M-DEV uses one M-F1 filter; package M-PK uses two.
            Harness.Exec("insert into sms_productGoods (BillNo,GoodNo,Num,Seq,deleted) values ('M-DEV','M-F1',1,1,0),('M-PK','M-F1',2,1,0)");
            // Links package M-PK to device M-DEV, so package lookups by the device find it.
            Harness.Exec("insert into sms_PackageGoods (BillNo,GoodNo,EquipmentType) values ('M-PK','M-DEV','618')");
            // SV1 is a service item at 50; PR1 is a plain product at 10, which SubmitService
            // rejects.
            Harness.Exec("insert into sms_product (ProductCode,ProductName,Price,IsService,IsEnable,Deleted,Seq) values ('SV1','Install',50,1,1,0,1),('PR1','Tap',10,0,1,0,2)");
            // Status 613 at point P401 with product M-DEV and this technician as worker makes
            // WO-P1 editable by the signed-in user.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,Status,ReceivePoint,RepairType,ProductNo,WorkerID) values ('WO-P1','613','P401','R1','M-DEV',@0)", Worker);
            Harness.Exec("insert into sys_warehouse (WarehouseCode,WarehouseName) values ('WH1','Van')");
            Harness.Exec("insert into sys_userWarehouseMap (UserCode,WarehouseCode) values (@0,'WH1')", Worker);
            // Stock of 5 M-F1 in the technician's warehouse is the limit CheckStock enforces.
            Harness.Exec("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values ('WH1','M-F1',5)");
            // Rule RN1 is a discount activity (type 2) at rate 0.9 for service year 2, checked at
            // construction time.
            Harness.Exec("insert into psi_demolitionRules (RuleNo,RuleName,ActivityType,FullAmount,AmountReduced,DiscountRate,Organize,ServiceYear,IsEnable,IsPass,CheckDate) values ('RN1','Rebate','2',0,0,0.9,'P4',2,1,'passed',@0)", DateTime.Now);
            Harness.Exec("insert into Psi_DemolitionRulesBrandMap (RuleNo,Brand) values ('RN1','B1')");
        }

        /// <summary>
        /// Every material gets UsedType T1, so each one's type parent resolves to 618.
        /// </summary>
        private static void Material(string code, string name, string model, string type, string brand, decimal price) =>
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,Model,EquipmentType,UsedBrand,UsedType,SalePrice,IsEnable,Deleted) values (@0,@1,@2,@3,@4,'T1',@5,1,0)",
                code, name, model, type, brand, price);

        /// <summary>
        /// Get sends the arguments in the query string after api and token.
        /// </summary>
        private JObject Get(string api, string args = "") => Harness.Get(new ProductHandler(), "api=" + api + "&token=" + token + "&" + args).Json;

        /// <summary>
        /// Post sends an empty query string and puts api, token and the form fields in the body.
        /// </summary>
        private JObject Post(string api, string form) => Harness.Post(new ProductHandler(), "", "api=" + api + "&token=" + token + "&" + form).Json;

        /// <summary>
        /// URL-encoding keeps the quotes, braces and commas of a JSON array intact inside a form
        /// field.
        /// </summary>
        private static string Json(string json) => HttpUtility.UrlEncode(json);

        private static int Count(string sql) => Harness.Scalar<int>(sql);

        [Fact]
        public void BrowseTheCatalogue()
        {
            // These first catalogue calls carry no token.
            Assert.Equal("1", (string)Harness.Get(new ProductHandler(), "api=test").Json["status"]);
            // Only M-DEV has RO in its model, so the keyword search finds exactly one material.
            Assert.Equal("M-DEV", (string)Harness.Get(new ProductHandler(), "api=GetProducts&keyname=RO").Json["data"].Single()["MaterialCode"]);
            // The filters of M-DEV come from its bill of material, which lists only M-F1.
            Assert.Equal("M-F1", (string)Harness.Get(new ProductHandler(), "api=GetProductAndFilterList&MaterialCode=M-DEV").Json["data"]["filters"].Single()["MaterialCode"]);
            // Only the top-level types come back, in Seq order; T1 is left out because its parent
            // is 618.
            Assert.Equal(new[] { "618", "619" }, Harness.Get(new ProductHandler(), "api=GetEquipmentType").Json["data"].Select(c => (string)c["value"]));
            Assert.Equal("PR1", (string)Get("GetProductList", "key=Tap")["data"]["rows"].Single()["ProductCode"]);
            // M-DEV is the single material of equipment type 618.
            Assert.Equal("M-DEV", (string)Get("GetAllProductList")["data"]["data"].Single()["value"]);
            // M-PK is offered for M-DEV through the package link seeded above.
            Assert.Equal("M-PK", (string)Get("GetAllProductListWX", "GoodNo=M-DEV")["data"]["data"].Single()["product"]["MaterialCode"]);
            // M-F1 has UsedType T1, whose parent 618 has text Device.
            Assert.Equal("Device", (string)Get("GetProductinfo", "MaterialCode=M-F1")["data"]["UsedTypeParentName"]);
            var codes = Get("GetProductCode")["data"];
            Assert.Equal("B1", (string)codes["BrandList"].Single()["value"]);
            Assert.Equal(2, codes["TypeList"].Count());
            // Both calls list the children of 618, which is only T1.
            Assert.Equal("T1", (string)Get("GetSecondProductCode", "ParentCode=618")["data"]["TypeList_"].Single()["value"]);
            Assert.Equal("T1", (string)Get("GetCodeType", "upcode=618")["data"].Single()["value"]);
            // Only SV1 is flagged as a service.
            Assert.Equal("SV1", (string)Get("GetAllServiceList")["data"].Single()["ProductCode"]);
        }

        [Fact]
        public void MaintainProductMasterData()
        {
            // The quote and semicolon are stripped, so NewBrand is stored; 620 sits one above 619,
            // the highest numeric code seeded.
            var code = Post("AddProductCode", "CodeType=UsedBrand&CodeText=" + HttpUtility.UrlEncode("New'Brand;"))["data"];
            Assert.Equal("620", (string)code["Code"]);
            // The new brand is appended to the point's managed brands with a comma.
            Assert.Equal("B1,NewBrand", Harness.Scalar<string>("select ManageBrandName from sys_organize where OrganizeCode='P401'"));
            // The stripped name now exists, so adding it again is refused.
            Assert.Equal("品牌名称已经存在，请确认！", (string)Post("AddProductCode", "CodeType=UsedBrand&CodeText=NewBrand")["msg"]);
            Assert.Equal("请输入添加的类型或品牌", (string)Post("AddProductCode", "CodeType=UsedType")["msg"]);

            Assert.Equal("1", (string)Post("AddProduct", "MaterialName=Tank&Model=T9&UsedBrand=B1&EquipmentType=619&ReminderTime=90")["status"]);
            // The new material is found by name and reminder time; its generated code starts with
            // CP.
            var created = Harness.Scalar<string>("select MaterialCode from sms_material where MaterialName='Tank' and ReminderTime=90 and IsEnable=1");
            Assert.StartsWith("CP", created);
            Assert.Equal("产品名称不能为空！", (string)Post("AddProduct", "UsedBrand=B1&EquipmentType=619")["msg"]);
            Assert.Equal("1", (string)Post("DelProduct", "MaterialCode=" + created)["status"]);
            // Deleting only sets the Deleted flag; the row stays.
            Assert.True(Harness.Scalar<bool>("select Deleted from sms_material where MaterialCode=@0", created));
            Assert.Equal("产品信息不存在", (string)Post("DelProduct", "MaterialCode=NONE")["msg"]);
        }

        [Fact]
        public void RecordMaterialsAndServicesOnAWorkOrder()
        {
            // A two-year package text for brand B1 at P401; WO-P1's device has brand B1, so one
            // package of year 2 is offered.
            Harness.Exec("insert into sms_TempPackageText (BillNo,ServiceYear,ServiceYearDescription,Text,OrganizeCode) values ('TP1',2,'Two years','x','P401')");
            Harness.Exec("insert into sms_TempPackageTextBrand (BillNo,UsedBrand) values ('TP1','B1')");
            Assert.Equal(2, (int)Get("GetMaterialType", "WorkOrderID=WO-P1")["data"]["Packages"].Single()["Year"]);
            // Key PP matches the model of M-F1 only.
            Assert.Equal("M-F1", (string)Get("GetMaterialList", "WorkOrderID=WO-P1&key=PP")["data"]["rows"].Single()["MaterialCode"]);
            // With IsStock=1 the list shows the 5 units held in the technician's warehouse.
            Assert.Equal(5, (int)Get("GetFilterList", "WorkOrderID=WO-P1&IsStock=1")["data"]["rows"].Single()["StockNum"]);
            // Type 619 covers M-F1 and M-F2.
            Assert.Equal(2, Get("GetAllMaterialList", "WorkOrderID=WO-P1&Type=619")["data"].Count());
            // Brand B1 yields package M-PK.
            Assert.Equal("M-PK", (string)Get("AddProductsWorkOder", "brand=B1")["data"]["rows"].Single()["MaterialCode"]);
            // The package bill of material lists M-F1 with quantity 2.
            Assert.Equal(2, (int)Get("GetPackageBom", "WorkOrderID=WO-P1&MaterialCode=M-PK")["data"].Single()["Num"]);

            Assert.Equal("1", (string)Post("SubmitTempMaterial", "WorkOrderID=WO-P1&material=" + Json("[{\"GoodNo\":\"M-F1\",\"Num\":1}]"))["status"]);
            // The temporary row's ID is what DelTempMaterial takes.
            var tempId = Harness.Scalar<int>("select ID from sms_WorkOrderMaterialsTemp where BillNo='WO-P1'");
            Assert.Equal("1", (string)Post("DelTempMaterial", "ID=" + tempId)["status"]);
            Post("SubmitTempMaterial", "WorkOrderID=WO-P1&material=" + Json("[{\"GoodNo\":\"M-F1\",\"Num\":1}]"));
            // Submitting Num 2 of M-F1 at 20 stores Money 2 × 20 = 40 and empties the temporary
            // rows.
            Assert.Equal("1", (string)Post("SubmitMaterial", "WorkOrderID=WO-P1&material=" + Json("[{\"GoodNo\":\"M-F1\",\"Num\":2}]"))["status"]);
            Assert.Equal(40m, Harness.Scalar<decimal>("select Money from sms_WorkOrderMaterials where BillNo='WO-P1' and GoodNo='M-F1'"));
            Assert.Equal(0, Count("select count(*) from sms_WorkOrderMaterialsTemp"));
            Assert.Equal("1", (string)Post("DelMaterial", "WorkOrderID=WO-P1&PackageID=M-F1")["status"]);
            Assert.Equal(0, Count("select count(*) from sms_WorkOrderMaterials"));
            // another technician's order keeps its materials
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,Status,WorkerID) values ('WO-P2','613','13900000999')");
            Harness.Exec("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Num) values ('WO-P2','M-F1',1)");
            Assert.Equal("工单信息异常，请重试或联系管理员！", (string)Post("SubmitMaterial", "WorkOrderID=WO-P2&material=" + Json("[{\"GoodNo\":\"M-F1\",\"Num\":2}]"))["msg"]);
            Assert.Equal("删除失败", (string)Post("DelMaterial", "WorkOrderID=WO-P2&PackageID=M-F1")["msg"]);
            Assert.Equal(1, Count("select count(*) from sms_WorkOrderMaterials where BillNo='WO-P2'"));
            // Clears the rows so the product checks below start empty.
            Harness.Exec("delete from sms_WorkOrderMaterials");

            // Adding the same device twice is refused, and an unknown code fails before any
            // insert.
            Assert.Equal("1", (string)Post("ApplyWorkProduct", "WorkOrderID=WO-P1&MaterialCode=M-DEV")["status"]);
            Assert.Equal("产品已经存在，请勿重新添加！", (string)Post("ApplyWorkProduct", "WorkOrderID=WO-P1&MaterialCode=M-DEV")["msg"]);
            Assert.Equal("产品信息不存在", (string)Post("ApplyWorkProduct", "WorkOrderID=WO-P1&MaterialCode=NONE")["msg"]);
            // BrandName is the text of the device's brand code B1.
            Assert.Equal("Aqua", Harness.Scalar<string>("select BrandName from sms_WorkOrderProducts where BillNo='WO-P1'"));
            Assert.Equal("1", (string)Post("DelWorkProduct", "WorkOrderID=WO-P1&MaterialCode=M-DEV")["status"]);
            Assert.Equal("产品信息不存在", (string)Post("DelWorkProduct", "WorkOrderID=WO-P1&MaterialCode=M-DEV")["msg"]);

            // Two SV1 services at 50 give Money 2 × 50 = 100.
            Assert.Equal("1", (string)Post("SubmitService", "WorkOrderID=WO-P1&service=" + Json("[{\"ProductCode\":\"SV1\",\"Num\":2}]"))["status"]);
            Assert.Equal(100m, Harness.Scalar<decimal>("select Money from sms_WorkOrderProduct where WorkOrderID='WO-P1'"));
            Assert.Equal("服务项目不存在:PR1", (string)Post("SubmitService", "WorkOrderID=WO-P1&service=" + Json("[{\"ProductCode\":\"PR1\"}]"))["msg"]);
            Assert.Equal("1", (string)Post("DelService", "WorkOrderID=WO-P1&ProductCode=SV1")["status"]);
            // A second delete finds nothing and reports failure.
            Assert.Equal("删除失败", (string)Post("DelService", "WorkOrderID=WO-P1&ProductCode=SV1")["msg"]);
        }

        [Fact]
        public void PackagesArePricedUnderTheInstantRebate()
        {
            // Rule RN1 applies to year 2 and lists brand B1.
            Assert.Equal("B1", (string)Get("GetInstantRebate", "WorkOrderID=WO-P1&year=2")["data"].Single()["BrandList"].Single());
            var material = "&material=" + Json("[{\"GoodNo\":\"M-F1\",\"Num\":2},{\"GoodNo\":\"M-F2\",\"Num\":1}]");
            var prices = Get("GetMaterialPriceByInstantRebate", "workorderID=WO-P1&year=2" + material)["data"];
            // M-F1 is 2 × 20 = 40, then 40 × 0.9 = 36; M-F2 keeps 1 × 30 = 30.
            Assert.Equal(new[] { 36m, 30m }, prices.Select(p => (decimal)p["Money"])); // 10% off brand B1 only

            // Switching RN1 to a spend threshold: 30 off the total once it reaches 30, less 10.
            Harness.Exec("update psi_demolitionRules set ActivityType='1',FullAmount=30,AmountReduced=10");
            // The first line, 40, reaches the threshold, so it becomes 40 − 10 = 30.
            Assert.Equal(30m, (decimal)Get("GetMaterialPriceByInstantRebate", "workorderID=WO-P1&year=2" + material)["data"][0]["Money"]);
            // No rule has service year 3, so none is offered.
            Assert.Empty(Get("GetInstantRebate", "WorkOrderID=WO-P1&year=3")["data"]);

            // The created package's code is used to read its temporary BOM, which has one line per
            // submitted material, so 2.
            var package = (string)Post("CreatePackage", "WorkOrderID=WO-P1&year=2&RuleNo=RN1" + material)["data"]["data"]["PackageCode"];
            Assert.Equal(2, Get("GetPackageTempBom", "WorkOrderID=WO-P1&MaterialCode=" + package)["data"].Count());
            Assert.Equal("1", (string)Post("DeleteTempPackage", "WorkOrderID=WO-P1&MaterialCode=" + package)["status"]);
            // The package is already gone, so the second delete fails.
            Assert.Equal("操作失败", (string)Post("DeleteTempPackage", "WorkOrderID=WO-P1&MaterialCode=" + package)["msg"]);
        }

        [Fact]
        public void WorkOrderStateGuardsTheMaterials()
        {
            var material = "&material=" + Json("[{\"GoodNo\":\"M-NONE\",\"Num\":1}]");
            // An unknown material is named in the refusal.
            Assert.Equal("物料信息不存在:M-NONE", (string)Post("SubmitMaterial", "WorkOrderID=WO-P1" + material)["msg"]);
            Assert.Equal("工单信息异常，请重试或联系管理员！", (string)Post("SubmitMaterial", "WorkOrderID=WO-NONE" + material)["msg"]);
            Assert.Equal("工单号不正确！", (string)Get("GetMaterialList", "WorkOrderID=WO-NONE")["msg"]);
            // Status 616 marks the order complete, which blocks edits.
            Harness.Exec("update sms_WorkOrder set Status='616'");
            Assert.Equal("当前工单已完成,请返回首页操作其他工单！", (string)Post("SubmitMaterial", "WorkOrderID=WO-P1" + material)["msg"]);
            // A paid sales order for WO-P1 blocks changes to its materials.
            Harness.Exec("insert into psi_salesOrder (BillNo,WorkOrderID,IsPay) values ('XS1','WO-P1',1)");
            Assert.Equal("工单已支付,无法修改用料！", (string)Post("DelMaterial", "WorkOrderID=WO-P1&PackageID=M-F1")["msg"]);
        }

        [Fact]
        public void SellMaterialsWithoutWorkOrder()
        {
            // Asking for the full stock of 5 passes.
            Assert.Equal("1", (string)Post("CheckStock", "material=" + Json("[{\"GoodNo\":\"M-F1\",\"Num\":5}]"))["status"]);
            var low = Post("CheckStock", "material=" + Json("[{\"GoodNo\":\"M-F1\",\"Num\":6}]"));
            // On a shortfall, status holds a JSON array of the short lines, each with its
            // available StockNum.
            Assert.Equal(5, (int)JArray.Parse((string)low["status"]).Single()["StockNum"]);

            // TC1 is in status 1011 and valid for 30 more days; TC2 has status 1012; TC3 expired
            // yesterday.
            Harness.Exec(@"insert into sms_consumerProduct (SaleOrderID,ProductCode,Status,EndDate) values
('TC1','M-PK','1011',@0),('TC2','M-PK','1012',@0),('TC3','M-PK','1011',@1)", DateTime.Now.AddDays(30), DateTime.Now.AddDays(-1));
            // WorkOrderID NO-1 has no order row, so materials are recorded against the card bill
            // number.
            Answer Sell(string bill) => Harness.Post(new ProductHandler(), "", "api=SubmitConsumerMaterial&token=" + token + "&WorkOrderID=NO-1&PackageMaterial="
                + Json("[{\"BillNo\":\"" + bill + "\",\"GoodNo\":\"M-F1\",\"Num\":2}]"));
            Assert.Equal("1", (string)Sell("TC1").Json["status"]);
            // The sale is stored under NO-1 with the card number TC1 and the sold quantity.
            Assert.Equal(2, Harness.Scalar<int>("select Num from sms_WorkOrderMaterials where BillNo='NO-1' and CardNumber='TC1'"));
            Assert.Equal("配件状态异常", (string)Sell("TC2").Json["msg"]);
            Assert.Equal("配件使用已超期", (string)Sell("TC3").Json["msg"]);
            Assert.Equal("配件信息不存在", (string)Sell("TCX").Json["msg"]);

            // Deleting with Num=1 lowers the quantity from 2 to 1; without Num the row goes.
            Assert.Equal("1", (string)Post("DelConsumerMaterial", "WorkOrderID=NO-1&BillNo=TC1&Num=1")["status"]);
            Assert.Equal(1, Harness.Scalar<int>("select Num from sms_WorkOrderMaterials where CardNumber='TC1'"));
            Assert.Equal("1", (string)Post("DelConsumerMaterial", "WorkOrderID=NO-1&BillNo=TC1")["status"]);
            Assert.Equal("删除失败", (string)Post("DelConsumerMaterial", "WorkOrderID=NO-1&BillNo=TC1")["msg"]);
        }

        [Fact]
        public void StockAndRequisitionLists()
        {
            // Two history entries an hour apart: a receipt of 5 and a sale of 2, so their date
            // order is fixed.
            Harness.Exec("insert into wsi_warehouseStockHistory (WorkerCode,MaterialCode,SrcBillNo,SrcBillType,Num,StockNum,CreateDate) values (@0,'M-F1','IN1','601',5,5,@1),(@0,'M-F1','XS1','607',2,3,@2)",
                Worker, DateTime.Now.AddHours(-2), DateTime.Now.AddHours(-1));
            var history = Get("GetAllMaterialStockList")["data"];
            // Both entries belong to the technician, so the total is 2.
            Assert.Equal(2, (int)history["total"]);
            Assert.Equal(3, (int)history["rows"][0]["StockNum"]); // a sale shows the stock before it: 1 + 2
            Assert.Equal("Van", (string)Get("GetWarehouseStock")["data"].Single()["WarehouseName"]);
            // Type 619 lists both filters; the first row shows the 5 in stock.
            var apply = Get("GetApplyList", "EquipmentType=619")["data"];
            Assert.Equal(2, (int)apply["total"]);
            Assert.Equal(5, (int)apply["rows"][0]["StockNum"]);
            // Only SO1 has passed audit; SO2 is a draft.
            Harness.Exec("insert into wsi_salesOut (BillNo,WorkerID,AuditState) values ('SO1',@0,'passed'),('SO2',@0,'draft')", Worker);
            Harness.Exec("insert into wsi_salesOutGoods (BillNo,GoodNo,Num) values ('SO1','M-F1',3),('SO2','M-F1',4)");
            // Only the passed SO1 counts, giving Num 3, not 3 + 4.
            Assert.Equal(3, (int)Get("GetMaterialListByWorker")["data"]["rows"].Single()["Num"]);
        }
    }
}
