/*
 * Drives the data generator over HTTP and checks with SQL what it writes. With no type it prints
 * random barcodes. Other types seed consumers with their contacts and devices, work orders with
 * their details, products and materials under their types, and a repair pass over materials that
 * have no attributes. The consumer test runs the two seeds in order because work orders are joined
 * to the consumers just written. Each seeding test clears its tables before and after, so the
 * fixed counts hold only when those tables start empty.
 */
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    // The generator writes through the hosted program (it ends each answer with Response.End); its counts are fixed.
    [Collection("db")]
    public class GeneratorHandlerTests
    {
        /// <summary>
        /// Runs a count query through the shared harness and reads its single value as an int.
        /// </summary>
        private static int Count(string sql) => Harness.Scalar<int>(sql);

        [Fact]
        public void WithoutTypePrintsHundredRandomBarcodes()
        {
            // The body is split on the break tag, and RemoveEmptyEntries drops any empty piece,
            // such as one after a trailing tag, so the array holds only the barcodes.
            var lines = Harness.Http("/GeneratorHandler.ashx").Body.Split(new[] { "<br/>" }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(100, lines.Length);
            // Each barcode is 13 digits: a fixed 69 followed by eleven more digits.
            Assert.All(lines, l => Assert.Matches("^69[0-9]{11}$", l));
        }

        [Fact]
        public void SeedsConsumersThenWorkOrdersForThem()
        {
            Harness.Clear("sms_Consumer", "sms_ContactPerson", "sms_DeviceRecord", "sms_WorkOrder", "sms_WorkOrderInfo");
            Assert.EndsWith(">>>>>>全部完成<<<<<<<<br/>", Harness.Http("/GeneratorHandler.ashx?type=consumer").Body);
            // Only rows that carry the test remark, a CS-prefixed ID and an eleven-character
            // mobile starting with 1 are counted. The pattern is 1 followed by ten underscores.
            Assert.Equal(3000, Count("select count(*) from sms_Consumer where Remark='测试专用' and ConsumerID like 'CS%' and Mobile like '1__________'"));
            Assert.Equal(0, Count("select count(*) from sms_ContactPerson where ConsumerID not in (select ConsumerID from sms_Consumer)"));
            // Any device that points at a missing consumer, or whose serial does not start with
            // 69, would make this count non-zero.
            Assert.Equal(0, Count("select count(*) from sms_DeviceRecord where ConsumerID not in (select ConsumerID from sms_Consumer) or SerialNum not like '69%'"));

            Harness.Http("/GeneratorHandler.ashx?type=workorder");
            // The inner join counts only orders whose consumer exists, so all 3000 orders must
            // point at seeded consumers.
            Assert.Equal(3000, Count("select count(*) from sms_WorkOrder A inner join sms_Consumer B on B.ConsumerID=A.ConsumerID where A.WorkOrderID like 'WO%'"));
            Assert.Equal(3, Count("select count(distinct TypeCode) from sms_WorkOrderInfo"));
            // 9000 detail rows over 3000 orders is three per order, and the join rejects any
            // detail whose order is missing.
            Assert.Equal(9000, Count("select count(*) from sms_WorkOrderInfo A inner join sms_WorkOrder B on B.WorkOrderID=A.WorkOrderID"));
            Harness.Clear("sms_Consumer", "sms_ContactPerson", "sms_DeviceRecord", "sms_WorkOrder", "sms_WorkOrderInfo");
        }

        [Fact]
        public void SeedsProductsAndMaterialsCodedByTheirType()
        {
            Harness.Clear("sms_product", "sms_productType", "sms_material", "sms_materialType");
            Harness.Http("/GeneratorHandler.ashx?type=product");
            // Product types are checked only by their lowest and highest codes, 0401 and 0420.
            Assert.Equal("0401,0420", Harness.Scalar<string>("select concat(min(ProductType),',',max(ProductType)) from sms_productType"));
            // Each product code must be its type code plus exactly four characters, and its sale
            // price must be cost times 1.5. For example, a cost of 10 gives a sale price of 15.
            Assert.Equal(10000, Count("select count(*) from sms_product where ProductCode like concat(ProductType,'____') and SalePrice=CostPrice*1.5"));

            Harness.Http("/GeneratorHandler.ashx?type=material");
            Assert.Equal(30, Count("select count(*) from sms_materialType"));
            var materials = Count("select count(*) from sms_material where MaterialCode like concat(MaterialType,'____') and IsEnable=1");
            // The material count varies per run, so it is bounded instead of fixed: 300 to 800 per
            // type over 30 types, that is 9000 to 24000.
            Assert.InRange(materials, 30 * 300, 30 * 800);
            // Equal to the whole table's count, so every material matched its type-based code
            // pattern and is enabled.
            Assert.Equal(materials, Count("select count(*) from sms_material"));
            Harness.Clear("sms_product", "sms_productType", "sms_material", "sms_materialType");
        }

        [Fact]
        public void FixesOnlyMaterialsWithoutAnyAttribute()
        {
            Harness.Clear("sms_material");
            // M1 has all four attributes null or empty, so it is the one row to fix. M2 already
            // has UsedType set and must stay as it is.
            Harness.Exec("insert into sms_material (MaterialCode, UsedType, UsedBrand, Specifications, EquipmentType) values ('M1', null, '', null, ''), ('M2', '170', null, null, null)");
            var body = Harness.Http("/GeneratorHandler.ashx?type=fixmaterial").Body;
            // The body opens with the number of rows found, here 1.
            Assert.StartsWith("一共有1个", body);
            // M1's four attributes receive the fixed values 168, 206, 576 and 619.
            Assert.Equal("168,206,576,619", Harness.Scalar<string>("select concat(UsedType,',',UsedBrand,',',Specifications,',',EquipmentType) from sms_material where MaterialCode='M1'"));
            // M2's UsedBrand stays null because the row already had an attribute.
            Assert.Null(Harness.Scalar<string>("select UsedBrand from sms_material where MaterialCode='M2'"));
        }
    }
}
