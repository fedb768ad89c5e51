/*
 * Fills the database with generated test data, with the kind of data picked by the "type" request
 * parameter in ProcessRequest. Each generator builds ParamInsert or ParamUpdate column lists and
 * hands them to a service one row at a time. After each row or row group it writes a dot and
 * flushes, so the browser shows progress while the run goes on. Parent rows go in before the child
 * rows that carry their keys: types before items, consumers before contacts and devices, and work
 * orders before their info rows. The work order run picks from existing consumers, so it depends
 * on the consumer run having filled that table.
 */
using System.Web;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI
{
    public class GeneratorHandler : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // Request.Params merges query string, form, cookie and server variable values, so
            // "type" may come from any of them. A missing or unmatched value falls to the default
            // branch.
            var action = context.Request.Params["type"];
            switch (action)
            {
                case "product":
                    // Every generated product type code starts with "04". GenerateProducts appends
                    // a two-digit counter to it.
                    GenerateProducts(context, "04");
                    break;
                case "material":
                    GenerateMaterials(context);
                    break;
                case "fixmaterial":
                    FixMaterials(context);
                    break;
                case "consumer":
                    GenerateCustomers(context);
                    break;
                case "workorder":
                    GenerateWorkorder(context);
                    break;
                default:
                    testFunc(context);
                    break;
            }
        }

        /// <summary>
        /// Sets four fixed column values on the materials selected by the query below, reporting
        /// the match count first and then one dot per update.
        /// </summary>
        private void FixMaterials(HttpContext context)
        {
            var service = new sms_materialService();
            var pqry = new ParamQuery();
            // The conditions are joined with AND, so a material is selected only if all four
            // columns meet Cp.FitNULL. These are the same four columns the loop then sets.
            pqry.AndWhere("UsedType", null, Cp.FitNULL);
            pqry.AndWhere("UsedBrand", null, Cp.FitNULL);
            pqry.AndWhere("Specifications", null, Cp.FitNULL);
            pqry.AndWhere("EquipmentType", null, Cp.FitNULL);
            var materialList = service.GetDynamicList(pqry);

            context.Response.Write("一共有" + materialList.Count.ToString() + "个...<br/>");
            context.Response.Flush();
            foreach (dynamic model in materialList)
            {
                var ppp = new ParamUpdate();
                // Each update is keyed by the row's MaterialCode, so there is one update call per
                // selected material, and every one receives the same four values.
                ppp.AndWhere("MaterialCode", model.MaterialCode);
                ppp.Column("UsedType", 168);
                ppp.Column("UsedBrand", 206);
                ppp.Column("Specifications", 576);
                ppp.Column("EquipmentType", 619);
                service.Update(ppp);
                context.Response.Write(".");
                context.Response.Flush();
            }
            context.Response.Write(">>>>>>全部完成<<<<<<<<br/>");
            context.Response.Flush();
            // Response.End stops the request here, so nothing after this point in the pipeline
            // writes to the output.
            context.Response.End();
        }

        /// <summary>
        /// Writes 100 values from the same generator call that GenerateCustomers uses for device
        /// serial numbers. Unlike the other branches, it does not end the response.
        /// </summary>
        static void testFunc(HttpContext context)
        {
            var rnd = new Bralera.Utils.RandomFunc();
            for (int i = 0; i < 100; i++)
            {
                context.Response.Write(rnd.getRandomNumber(13, "69") + "<br/>");
                context.Response.Flush();
            }
        }

        /// <summary>
        /// Inserts 3000 work orders, each tied to a randomly chosen existing consumer, and gives
        /// each one three info rows under the same WorkOrderID.
        /// </summary>
        static void GenerateWorkorder(HttpContext context)
        {
            context.Response.Write("Begin Generate workorder...<br/>");
            var wo_service = new sms_WorkOrderService();
            var infoService = new sms_WorkOrderInfoService();
            var consumerSrv = new sms_ConsumerService();
            var rnd = new Bralera.Utils.RandomFunc();
            // Consumers are loaded once, before the loop, and every work order draws its
            // ConsumerID from this list.
            var result = consumerSrv.GetModelList(null);
            context.Response.Write("开始第" + "1" + "个用户的创建...<br/>");
            context.Response.Flush();
            for (int i = 0; i < 3000; i++)
            {
                // The key is made before any insert so that the header row and the three info rows
                // below all share it.
                var workOrderID = wo_service.GetModelKey(KeyType.Time, "WorkOrderID", "WO");
                var consumer = result[rnd.randomObj.Next(result.Count)];

                ParamInsert ppp = new ParamInsert();
                ppp.Column("WorkOrderID", workOrderID);
                ppp.Column("ConsumerID", consumer.ConsumerID);
                ppp.Column("ProductNo", "CP-20170629-0523");
                ppp.Column("ServiceType", 116);//服务类型
                ppp.Column("Source", 131);//来源
                ppp.Column("FactoryID", 310);
                ppp.Column("RepairType", 735);
                // Status is drawn from these eight codes, and the 8 passed to Next must stay equal
                // to the array length.
                string[] arr = { "790", "608", "614", "613", "788", "731", "609", "793" };
                ppp.Column("Status", arr[rnd.randomObj.Next(8)]);
                ppp.Column("Priority", 704);//重要程度
                ppp.Column("ReceivePoint", "04");//网点
                ppp.Column("CreatePerson", "管理员");
                ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                ppp.Column("Remark", "测试专用");
                wo_service.Insert(ppp);

                // The three info rows differ only in Title, TypeName and TypeCode. All other
                // columns are the same.
                ppp = new ParamInsert();
                ppp.Column("WorkOrderID", workOrderID);
                ppp.Column("Title", "设备序列号");
                ppp.Column("TypeName", "序列号");
                ppp.Column("TypeCode", 727);
                ppp.Column("IsEnable", 1);
                ppp.Column("Num", 1);
                ppp.Column("CreatePerson", "管理员");
                ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                ppp.Column("Remark", "测试专用");
                infoService.Insert(ppp);
                ppp = new ParamInsert();
                ppp.Column("WorkOrderID", workOrderID);
                ppp.Column("Title", "原水TDS值");
                ppp.Column("TypeName", "原水TDS值");
                ppp.Column("TypeCode", 890);
                ppp.Column("IsEnable", 1);
                ppp.Column("Num", 1);
                ppp.Column("CreatePerson", "管理员");
                ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                ppp.Column("Remark", "测试专用");
                infoService.Insert(ppp);
                ppp = new ParamInsert();
                ppp.Column("WorkOrderID", workOrderID);
                ppp.Column("Title", "水压值");
                ppp.Column("TypeName", "水压值");
                ppp.Column("TypeCode", 892);
                ppp.Column("IsEnable", 1);
                ppp.Column("Num", 1);
                ppp.Column("CreatePerson", "管理员");
                ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                ppp.Column("Remark", "测试专用");
                infoService.Insert(ppp);

                context.Response.Write(".");
                // The break is written after the dot when i is 0, 500, 1000 and so on. The first
                // output line therefore holds one dot, and each later line holds 500.
                if (i % 500 == 0) context.Response.Write("<br/>");
                context.Response.Flush();
            }
            context.Response.Write(">>>>>>全部完成<<<<<<<<br/>");
            context.Response.Flush();
            context.Response.End();
        }

        /// <summary>
        /// Inserts 3000 consumers, each followed by a random number of contact rows and device rows
        /// that reference its ConsumerID.
        /// </summary>
        static void GenerateCustomers(HttpContext context)
        {
            context.Response.Write("Begin Generate cutomers...<br/>");
            var customer_service = new sms_ConsumerService();
            var customerContact_service = new sms_ContactPersonService();
            var customerProduct_service = new sms_DeviceRecordService();
            var rnd = new Bralera.Utils.RandomFunc();
            for (int i = 0; i < 3000; i++)
            {
                context.Response.Write("开始第" + i.ToString() + "个用户的创建...<br/>");
                context.Response.Flush();
                // The key is generated before the consumer insert because the contact and device
                // rows below reuse customerId.
                var customerId = customer_service.GetModelKey(KeyType.Time, "ConsumerID", "CS");
                ParamInsert ppp = new ParamInsert();
                ppp.Column("ConsumerID", customerId);
                ppp.Column("Name", rnd.GetRandomChinese(rnd.randomObj.Next(2, 5)));
                ppp.Column("Mobile", rnd.GetRandomMobile());
                ppp.Column("Type", 465);
                ppp.Column("CreatePerson", "管理员");
                ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                ppp.Column("Province", "330000");
                ppp.Column("City", "330100");
                ppp.Column("Town", "330183");
                ppp.Column("DetailAddress", rnd.GetRandomChinese(rnd.randomObj.Next(8, 20)));
                ppp.Column("Remark", "测试专用");
                customer_service.Insert(ppp);
                // The loop condition calls Next again on every pass, so the count is not fixed in
                // advance. The loop stops at the first pass whose fresh draw is not above m; for
                // example, a first draw of 0 gives no contacts.
                for (int m = 0; m < rnd.randomObj.Next(3); m++)
                {
                    ppp = new ParamInsert();
                    ppp.Column("ContactID", customerContact_service.GetModelKey(KeyType.Time, "ContactID", "CP"));
                    ppp.Column("ConsumerID", customerId);
                    ppp.Column("Name", rnd.GetRandomChinese(rnd.randomObj.Next(2, 5)));
                    ppp.Column("Sex", rnd.randomObj.Next(2) == 0 ? "男" : "女");
                    ppp.Column("Mobile", rnd.GetRandomMobile());
                    ppp.Column("CreatePerson", "管理员");
                    ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                    ppp.Column("Remark", "测试专用");
                    customerContact_service.Insert(ppp);
                }

                // The device bound is redrawn on each pass in the same way as the contact loop
                // above.
                for (int m = 0; m < rnd.randomObj.Next(2); m++)
                {
                    ppp = new ParamInsert();
                    ppp.Column("DeviceNo", customerProduct_service.GetModelKey(KeyType.Time, "DeviceNo", "DR"));
                    ppp.Column("ConsumerID", customerId);
                    ppp.Column("ProductCode", "CP-20170629-0523");
                    ppp.Column("Category", 168);
                    ppp.Column("Brand", 206);
                    ppp.Column("Model", "RO-185");
                    ppp.Column("SerialNum", rnd.getRandomNumber(13, "69"));
                    ppp.Column("InstallDate", rnd.GetRandomTimeString(30));
                    ppp.Column("InstallPerson", rnd.GetRandomChinese(rnd.randomObj.Next(2, 5)));
                    ppp.Column("InstallAddr", rnd.GetRandomChinese(rnd.randomObj.Next(5, 10)));
                    ppp.Column("CreatePerson", "管理员");
                    ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                    ppp.Column("Remark", "测试专用");
                    ppp.Column("Organize", "04060103010104");
                    ppp.Column("Province", "330000");
                    ppp.Column("City", "330100");
                    ppp.Column("Town", "330183");
                    ppp.Column("Remark", "测试专用");
                    customerProduct_service.Insert(ppp);
                }

                context.Response.Write(".");
                context.Response.Flush();
            }
            context.Response.Write(">>>>>>全部完成<<<<<<<<br/>");
            context.Response.Flush();
            context.Response.End();
        }

        /// <summary>
        /// Creates 30 material types and, for each one, a randomly sized batch of materials filed
        /// under that type code.
        /// </summary>
        static void GenerateMaterials(HttpContext context)
        {
            context.Response.Write("Begin Generate Products...<br/>");
            var m_service = new sms_materialService();
            var typeService = new sms_materialTypeService();
            var rnd = new Bralera.Utils.RandomFunc();
            for (int i = 0; i < 30; i++)
            {
                context.Response.Write("开始第" + i.ToString() + "个类别的创建...<br/>");
                context.Response.Flush();
                // The type code is checked against the table before use. The type row is inserted
                // before any material refers to it.
                string product_type = GetNextMaretialTypeId(rnd, typeService);
                ParamInsert ppp = new ParamInsert();
                ppp.Column("MaterialType", product_type);
                ppp.Column("MaterialTypeName", rnd.GetRandomChinese(rnd.randomObj.Next(2, 5)));
                ppp.Column("CreatePerson", "管理员");
                ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                ppp.Column("Remark", "测试专用");
                typeService.Insert(ppp);
                // This count is drawn once per type and controls both the progress message and the
                // inner loop.
                int ct = rnd.randomObj.Next(300, 800);
                context.Response.Write("开始创建该类别的" + ct.ToString() + "个物料...<br/>");
                context.Response.Flush();
                for (int j = 0; j < ct; j++)
                {
                    // A new code is requested from the service for each material, passing the
                    // current type code.
                    string product_code = m_service.GetNewMaterialCode(product_type);
                    ppp = new ParamInsert();
                    ppp.Column("MaterialCode", product_code);
                    ppp.Column("MaterialName", rnd.GetRandomChars(5, true));
                    ppp.Column("MaterialType", product_type);
                    ppp.Column("CreatePerson", "管理员");
                    ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                    ppp.Column("Remark", "测试专用");
                    ppp.Column("IsEnable", 1);
                    ppp.Column("ManagementStyle", rnd.randomObj.Next(2) == 0 ? 573 : 574);
                    ppp.Column("Pic", "/Upload/material/YC00021.jpg");
                    ppp.Column("CompanyCode", rnd.GetRandomChars(5, true));
                    // The number is left-padded with zeros to ten characters; for example, 12345
                    // becomes "0000012345".
                    ppp.Column("InternalCode", rnd.randomObj.Next(100000000).ToString().PadLeft(10, '0'));
                    // Both prices are derived from cost as doubles; for example, a cost of 200
                    // gives SalePrice 300.0 and PromotionPrice 260.0.
                    int cost = rnd.randomObj.Next(1, 1000);
                    ppp.Column("CostPrice", cost);
                    ppp.Column("SalePrice", cost * 1.5);
                    ppp.Column("PromotionPrice", cost * 1.3);
                    ppp.Column("Percentage", rnd.randomObj.Next(1, 20));
                    ppp.Column("LimitedTime", 20);
                    m_service.Insert(ppp);
                    context.Response.Write(".");
                    context.Response.Flush();
                }
                context.Response.Write("<br/>该类别添加完毕...<br/>");
                context.Response.Flush();
            }
            context.Response.Write(">>>>>>全部完成<<<<<<<<br/>");
            context.Response.Flush();
            context.Response.End();
        }

        /// <summary>
        /// Draws a four-character key and queries the material type table for it. If any row
        /// matches, it recurses and tries a fresh key, so each attempt costs one query until an
        /// unused key is found.
        /// </summary>
        private static string GetNextMaretialTypeId(RandomFunc rnd, sms_materialTypeService materialTypeService)
        {
            string tryKey = rnd.GetRandomChars(4, true);
            var pqry = new ParamQuery();
            pqry.AndWhere("MaterialType", tryKey);
            var list = materialTypeService.GetDynamicList(pqry);
            if (list != null && list.Count >= 1)
            {
                return GetNextMaretialTypeId(rnd, materialTypeService);
            }
            else
            {
                return tryKey;
            }
        }

        /// <summary>
        /// Creates 20 product types numbered from startStr, with 500 products under each type.
        /// </summary>
        static void GenerateProducts(HttpContext context, string startStr)
        {
            context.Response.Write("Begin Generate Products...<br/>");
            var m_service = new sms_productService();
            var typeService = new sms_productTypeService();
            var rnd = new Bralera.Utils.RandomFunc();
            for (int i = 0; i < 20; i++)
            {
                context.Response.Write("开始第" + i.ToString() + "个类别的创建...<br/>");
                context.Response.Flush();
                // The type code is built from startStr and a two-digit counter; with "04", i = 0
                // gives "0401" and i = 19 gives "0420".
                string product_type = startStr + (i + 1).ToString().PadLeft(2, '0');
                ParamInsert ppp = new ParamInsert();
                ppp.Column("ProductType", product_type);
                ppp.Column("ProductTypeName", rnd.GetRandomChinese(rnd.randomObj.Next(2, 5)));
                ppp.Column("CreatePerson", "管理员");
                ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                typeService.Insert(ppp);
                context.Response.Write("开始创建该类别的500个产品...<br/>");
                context.Response.Flush();
                for (int j = 0; j < 500; j++)
                {
                    // A product code is requested per product from the type code, after that
                    // type's row has been inserted above.
                    string product_code = m_service.GetNewProductCode(product_type);
                    ppp = new ParamInsert();
                    ppp.Column("ProductCode", product_code);
                    ppp.Column("ProductName", rnd.GetRandomChinese(rnd.randomObj.Next(2, 5)));
                    ppp.Column("ProductType", product_type);
                    ppp.Column("CreatePerson", "管理员");
                    ppp.Column("CreateDate", rnd.GetRandomTimeString(30));
                    ppp.Column("Remark", "测试专用");
                    ppp.Column("IsEnable", 1);
                    int cost = rnd.randomObj.Next(1, 1000);
                    ppp.Column("CostPrice", cost);
                    ppp.Column("SalePrice", cost * 1.5);
                    ppp.Column("PromotionPrice", cost * 1.3);
                    ppp.Column("Percentage", rnd.randomObj.Next(1, 20));
                    m_service.Insert(ppp);
                    context.Response.Write(".");
                    context.Response.Flush();
                }
                context.Response.Write("<br/>该类别添加完毕...<br/>");
                context.Response.Flush();
            }
            context.Response.Write(">>>>>>全部完成<<<<<<<<br/>");
            context.Response.Flush();
            context.Response.End();
        }

        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests. The class holds no
        /// fields, and each method creates its own services and RandomFunc.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}
