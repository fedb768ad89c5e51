/*
 * Tests TopHandler, which takes Tmall orders by action name: it creates a work order with its
 * consumer, reports whether a woid exists, and updates an order. The constructor seeds a brand
 * code and a material whose Model is SKU1. It also seeds a three-level address-code chain and a
 * stubbed map place, so the default address resolves to district 440305. Top sends every order
 * field and varies only the action, woid, address and SKU.
 */
using System;
using System.Web;
using Bralera.Web.WebAPI.MallApi;
using Stubs.QQMap;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class TopHandlerTests
    {
        public TopHandlerTests()
        {
            Harness.Clear("sms_WorkOrder", "sms_Consumer", "sms_MallConsumerMap", "sms_serviceLog", "sys_code", "sms_material", "sys_addressCode");
            Harness.Exec("insert into sys_code (Code,CodeType,Text) values ('UB1','usedbrand','BrandX')");
            Harness.Exec("insert into sms_material (MaterialCode,UsedBrand,Model,EquipmentType) values ('P1','UB1','SKU1','618')");
            Harness.Exec("insert into sys_addressCode (id,name,pid) values ('44','广东省','0'),('4403','深圳市','44'),('440305','南山区','4403')");
            // The stub place's province, city and district names match the sys_addressCode rows,
            // and that is how the consumer's Town becomes 440305.
            QQMapService.AddPlace("深圳市南山区科技园", 113.95, 22.54, "广东省", "深圳市", "南山区");
        }

        private static Answer Top(string action, string woid, string address = "广东省深圳市南山区科技园1号", string sku = "SKU1") =>
            Harness.Get(new TopHandler(), "action=" + action + "&woid=" + woid + "&Address=" + HttpUtility.UrlEncode(address) + "&DeviceBrand=BrandX&DeviceSUK=" + sku +
                "&Name=Chen&Mobile=13800000001&ServiceType=S1&request=Leaks&bizOrderId=TB9&BuyTime=2024-05-01&ServiceTime=2024-06-01&ClientID=CL1&ProID=PR1");

        [Fact]
        public void TmallCreatesAndUpdatesAnOrder()
        {
            Assert.Equal("操作成功", (string)Top("CreateWorkOrder", "TM1").Json["msg"]);
            var order = Harness.Scalar<dynamic>("select A.Status,A.ProductNo,A.SaleOrderNum,A.WakeUpDate,B.Town from sms_WorkOrder A join sms_Consumer B on A.ConsumerID=B.ConsumerID where A.FactoryWO='TM1'");
            // The new order gets status 298, the material P1 found by its Model SKU1, and
            // bizOrderId TB9 as SaleOrderNum.
            Assert.Equal(new object[] { "298", "P1", "TB9", "440305" }, new object[] { order.Status, order.ProductNo, order.SaleOrderNum, order.Town });
            Assert.True(order.WakeUpDate > DateTime.Now.AddDays(6));
            Assert.Equal("天猫派单，还未发货", Harness.Scalar<string>("select Remark from sms_serviceLog"));
            // Creating the same woid again answers "already created".
            Assert.Equal("已经创建", (string)Top("CreateWorkOrder", "TM1").Json["msg"]);

            Assert.Equal("1", (string)Top("GetWorkOrderId", "TM1").Json["data"]);
            // GetWorkOrderId answers "1" for a known woid and "0" for an unknown one.
            Assert.Equal("0", (string)Top("GetWorkOrderId", "TM9").Json["data"]);
            Assert.Equal("已经更新", (string)Top("UpdateWorkOrder", "TM1").Json["msg"]);
            // An update sets status 608 and writes a second service log.
            Assert.Equal("608", Harness.Scalar<string>("select Status from sms_WorkOrder where FactoryWO='TM1'"));
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_serviceLog"));
        }

        [Fact]
        public void AnOrderForTheSameClientGoesToHisConsumerAndAnUnknownAddressIsNoted()
        {
            Top("CreateWorkOrder", "TM1");
            Assert.Equal("操作成功", (string)Top("CreateWorkOrder", "TM2", "火星基地").Json["msg"]);
            // The second order has the same mobile and ClientID, so it reuses the one consumer.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_Consumer"));
            // An address the map cannot resolve still creates the order, with a remark quoting
            // that address.
            Assert.Equal("地址解析错误，请手动选择地址：(火星基地)", Harness.Scalar<string>("select Remark from sms_WorkOrder where FactoryWO='TM2'"));
        }

        [Fact]
        public void AnUnknownDeviceOrNoActionIsRefused()
        {
            // SKU9 matches no material, so the order is refused with 406 and nothing is written.
            var answer = Top("CreateWorkOrder", "TM3", sku: "SKU9");
            Assert.Equal(406, answer.Status);
            Assert.Equal("无法识别设备信息!", (string)answer.Json["msg"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_WorkOrder"));
            Assert.Equal("No Action Selected!", (string)Harness.Get(new TopHandler(), "woid=TM3").Json["msg"]);
        }
    }
}
