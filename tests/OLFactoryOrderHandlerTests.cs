/*
 * Tests the partner order handler, which turns partner JSON payloads into work orders and applies
 * later urge, remark, cancel and quality-check actions to them. Each test gets a fresh instance,
 * so the constructor empties the involved tables and seeds the codes, one material, a three-level
 * address tree and one seller source. Call wraps every request in a key/data envelope, and Create
 * fills in a placeable order that tests vary one argument at a time. Wo and the direct SQL queries
 * read the stored rows back.
 */
using System;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, which matters because every
    /// constructor clears the same shared tables.
    /// </summary>
    [Collection("db")]
    public class OLFactoryOrderHandlerTests
    {
        public OLFactoryOrderHandlerTests()
        {
            // xUnit builds a new instance for every test, so this clearing runs before each test.
            Harness.Clear("sms_WorkOrder", "sms_WorkOrderProducts", "sms_Consumer", "sms_ConsumerAddress", "sms_material", "sys_code", "sys_addressCode",
                "sys_SingleSource", "sys_ServiceTypeSettleCondition", "sms_serviceLog", "sms_maintainLog", "sms_ReviewLog");
            // Each entry is Code,CodeType,Text,ParentCode; the ServiceType rows carry a parent
            // code, and the creation test expects ServiceType 118 next to RepairType R1, matching
            // R1's parent here.
            foreach (var c in new[] { "B1,UsedBrand,zenreza,", "CT1,CustomerType,普通用户,", "CT2,CustomerType,VIP用户,", "IS1,InformationType,厂家派单,", "BU1,BasicUnit,个,", "MS1,ManagementStyle,序列号,",
                "U1,EquipmentType,净水器,", "PT1,PayType,现金支付,", "R1,ServiceType,上门维修,118", "R2,ServiceType,鉴定单,116", "CR1,BrandData,不需要了," })
            {
                // A trailing comma yields an empty fourth field, so ParentCode is stored as an
                // empty string, not null.
                var f = c.Split(',');
                Harness.Exec("insert into sys_code (Code,CodeType,Text,ParentCode,IsEnable) values (@0,@1,@2,@3,1)", f[0], f[1], f[2], f[3]);
            }
            // Factory code F-100 and model X5 equal Create's defaults, so the default order finds
            // this device as M1.
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,Model,FactoryCode,UsedBrand,UsedType,EquipmentType,SalePrice,IsEnable,Deleted) values ('M1','Purifier','X5','F-100','B1','U1','618',99,1,0)");
            // The three rows form the province/city/district chain named by Create's default
            // address path.
            Harness.Exec("insert into sys_addressCode (id,name,pid) values ('33','浙江省','0'),('3302','宁波市','33'),('330212','鄞州区','3302')");
            Harness.Exec("insert into sys_SingleSource (Code,Name) values ('S1','宁波欧净科技有限公司')");
        }

        /// <summary>
        /// The api goes in the query string and the partner payload in the JSON body; parts a
        /// caller leaves out are serialized as null members of data.
        /// </summary>
        private static Answer Call(string api, object action, object order = null, object product = null, object data = null) =>
            Harness.Post(new OLFactoryOrderHandler(), "api=" + api,
                JsonConvert.SerializeObject(new { key = "ol-partner-key", data = new { action, order, product, data } }), "application/json");

        /// <summary>
        /// The defaults produce an order the handler accepts, so each refusal test changes only the
        /// argument under test.
        /// </summary>
        private static Answer Create(string number, string item = "维修", string type = "漏水维修", string code = "F-100", string model = "X5", string address = "浙江省/宁波市/鄞州区", string detail = "1 Road") =>
            Call("CreateWorkOrder", new { order_number = number, @operator = "Li", type = "工单派发", remarks = "r" },
                new { customer_name = "Wang", service_contact = "Wang", service_contact_phone = "13800000001", service_address = address, service_detail_address = detail,
                    service_type = type, service_category = "普通", service_item = item, expected_time = "2030-01-02 09:30:00", rework = "0", associated_order = "" },
                new { product_brand = "OL", product_code = code, machine_type = model, sn_number2 = "SN1", order_warranty = "保内", service_policy = "std" });

        /// <summary>
        /// The column text is spliced into the SQL, which lets callers pass concat_ws expressions
        /// and check several columns with one string.
        /// </summary>
        private static string Wo(string column, string factoryWO = "HY1") => Harness.Scalar<string>("select " + column + " from sms_WorkOrder where FactoryWO=@0", factoryWO);

        /// <summary>
        /// Inserts order WS1 with factory number HY1 and device D1, so the follow-up actions have
        /// an existing order to act on.
        /// </summary>
        private static void Order(string status = "608") =>
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,FactoryWO,Status,DeviceNo,CreateDate) values ('WS1','HY1',@0,'D1',NOW())", status);

        [Fact]
        public void CreateWorkOrderAddsTheOrderItsConsumerAndProduct()
        {
            // OLWorkOrder.Orders is static, so this entry outlives the test; the buy date asserted
            // below is taken from it.
            OLWorkOrder.Orders["HY1"] = "{\"buy_date\":\"2023-05-06\"}";
            var answer = Create("HY1");
            // Joining HTTP status and the JSON code checks both in one assert: 200 and code 0 for
            // success.
            Assert.Equal("200 0", answer.Status + " " + answer.Json["code"]);
            var id = (string)answer.Json["order_number"];
            // The new id is WS followed by today's date in yyMMdd form.
            Assert.StartsWith("WS" + DateTime.Now.ToString("yyMMdd"), id);
            Assert.Equal(id, Wo("WorkOrderID"));
            Assert.Equal("608|118|R1|802|CT1|S1|IS1|PT1|2023-05-06", Wo("concat_ws('|',Status,ServiceType,RepairType,IsInContract,ConsumerType,Seller,InformationSources,FactoryPayType,date(BuyDate))"));
            // Area is built from the address path segments, and the consumer is keyed by the
            // contact phone.
            Assert.Equal("13800000001|浙江省省/宁波市/鄞州区/", Harness.Scalar<string>("select concat(Mobile,'|',Area) from sms_Consumer where ConsumerID=@0", Wo("ConsumerID")));
            // The detail address puts province and city in brackets, then the district and the
            // free-text detail.
            Assert.Equal("[浙江省宁波市]鄞州区1 Road", Harness.Scalar<string>("select DetailAddress from sms_ConsumerAddress where ID=@0", Wo("ConsumerAddressId")));
            Assert.Equal("M1|SN1|1", Harness.Scalar<string>("select concat(GoodNo,'|',SerialNum,'|',IsInContract) from sms_WorkOrderProducts where BillNo=@0", id));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_serviceLog where WorkOrderID=@0", id));

            // Same contact phone with a different detail address gets a new address row rather
            // than reusing the first.
            Create("HY5", detail: "2 Street"); // the same customer at another address
            Assert.Equal("[浙江省宁波市]鄞州区2 Street", Harness.Scalar<string>("select DetailAddress from sms_ConsumerAddress where ID=@0", Wo("ConsumerAddressId", "HY5")));
        }

        [Fact]
        public void CreateWorkOrderRefusesWhatItCannotPlace()
        {
            // Each call breaks one rule: unknown device, an unresolvable province, an item that
            // does not fit the type, and a type with no mapping.
            Assert.Equal("未在4s内找到对应的设备！", (string)Create("HY2", code: "NONE", model: "NONE").Json["message"]);
            Assert.Equal("地址格式有误!", (string)Create("HY2", address: "火星省/x").Json["message"]);
            Assert.Equal("该子类别在4s中对应的工单类型为：维修", (string)Create("HY2", item: "安装").Json["message"]);
            Assert.Equal("子类别未匹配", (string)Create("HY2", type: "清洗").Json["message"]);
            // No refused call leaves a work order behind.
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_WorkOrder"));

            // A settle condition for brand B1 maps the factory type to R9, so the order is
            // accepted even with the unknown product code and stores R9 as RepairType.
            Harness.Exec("insert into sys_ServiceTypeSettleCondition (CompareType,UsedBrand,FactoryData,CompareData) values ('ServiceType','B1','清洗','R9')");
            Assert.Equal(0, (int)Create("HY2", code: "NONE", type: "清洗").Json["code"]);
            Assert.Equal("R9", Wo("RepairType", "HY2"));
            // A second dispatch with the same factory number is refused.
            Assert.Equal("请不要重复派发工单", (string)Create("HY2").Json["message"]);
            Create("HY3");
            // HY3 uses the same contact as HY2, so the consumer row is reused and only one exists.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_Consumer"));
        }

        [Fact]
        public void PartnerUrgesRemarksCancelsAndChecksAnOrder()
        {
            Order();
            // The maintain log row for device D1 is what the quality check later moves to status
            // 620.
            Harness.Exec("insert into sms_maintainLog (deviceNo,ReviewStatus) values ('D1','621')");
            var action = new { order_number = "HY1", @operator = "Li", type = "催单", remarks = "late" };
            Assert.Equal("ReminderOrder", (string)Call("ReminderOrder", action, data: new { urge_reson = "slow" }).Json["action"]);
            // The remark combines type, urge reason and remarks, and IsReminder is set to 1, which
            // makes a second urge fail.
            Assert.Equal("催单-slow:late|1|示例厂家Li", Wo("concat_ws('|',Remark,IsReminder,UpdatePerson)"));
            Assert.Equal("该工单已被催办过", (string)Call("ReminderOrder", action, data: new { urge_reson = "slow" }).Json["message"]);

            Assert.Equal("RemarkOrder", (string)Call("RemarkOrder", action).Json["action"]);
            Assert.Equal("催单:late|明岚Li", Wo("concat_ws('|',Remark,UpdatePerson)"));

            // The cancel reason must match the text of a BrandData code; only the seeded one is
            // accepted.
            Assert.Equal("取消原因未匹配", (string)Call("RepealOrder", action, data: new { cancel_reason = "other" }).Json["message"]);
            Assert.Equal(0, (int)Call("RepealOrder", action, data: new { cancel_reason = "不需要了" }).Json["code"]);
            Assert.Equal("788|1541", Wo("concat_ws('|',Status,CancelReason)"));
            // Cancelling writes a review log holding the reason text and the partner remarks.
            Assert.Equal("不需要了|late", Harness.Scalar<string>("select concat(ReviewResult,'|',Reason) from sms_ReviewLog"));
            Assert.Equal("该工单已被取消", (string)Call("RepealOrder", action, data: new { cancel_reason = "不需要了" }).Json["message"]);
            // Once cancelled, the order no longer counts as existing for remarks.
            Assert.Equal("不存在此工单", (string)Call("RemarkOrder", action).Json["message"]);

            var check = new { order_number = "HY1", @operator = "Li", type = "重新办理", remarks = "again" };
            // A quality check of type 重新办理 brings the cancelled order back to 608, sets the
            // maintain log to 620 and logs the recovery.
            Assert.Equal("CheckQualityInform", (string)Call("CheckQualityInform", check, data: new { quality_result = "ok" }).Json["action"]);
            Assert.Equal("608|华拓Li", Wo("concat_ws('|',Status,CancelReason)"));
            Assert.Equal("620", Harness.Scalar<string>("select ReviewStatus from sms_maintainLog"));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_ReviewLog where ReviewResult='取消工单恢复'"));
        }

        [Fact]
        public void QualityCheckEndsAnOrderAndUnknownOrdersAreRefused()
        {
            Order();
            var end = new { order_number = "HY1", @operator = "Li", type = "结束工单", remarks = "done" };
            // A quality check of type 结束工单 ends the order with status 609 and writes the same
            // status to its service log.
            Assert.Equal(0, (int)Call("CheckQualityInform", end, data: new { quality_result = "pass" }).Json["code"]);
            Assert.Equal("609|结束工单-pass:done", Wo("concat_ws('|',Status,Remark)"));
            Assert.Equal("609", Harness.Scalar<string>("select ServiceStatus from sms_serviceLog where WorkOrderID='WS1'"));

            var unknown = new { order_number = "NOPE", @operator = "Li", type = "结束工单", remarks = "" };
            // Every action on a factory number with no order is refused; unused data members are
            // sent empty.
            foreach (var api in new[] { "CheckQualityInform", "ReminderOrder", "RemarkOrder" })
                Assert.Equal("不存在此工单", (string)Call(api, unknown, data: new { quality_result = "", urge_reson = "" }).Json["message"]);
            Assert.Equal("该工单已被取消", (string)Call("RepealOrder", unknown, data: new { cancel_reason = "不需要了" }).Json["message"]);
            // An api name the handler does not know gets HTTP 501.
            Assert.Equal(501, Call("Other", unknown).Status);
        }
    }
}
