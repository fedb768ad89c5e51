/*
 * Tests WorkReceiveHandler, which gives a technician's views of work orders and of their details
 * at each stage. The constructor signs in as W100 at ORG01. It then seeds one consumer with an
 * address, code texts, an organize, and four orders that differ in status and worker. Get appends
 * the token to every query.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class WorkReceiveHandlerTests
    {
        private readonly string token;

        public WorkReceiveHandlerTests()
        {
            token = Harness.SignIn("W100", "ORG01");
            Harness.Clear("sms_WorkOrder", "sms_Consumer", "sms_ConsumerAddress", "sys_code", "sys_organize", "sys_addressCode");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile) values ('C1','Li','13800000001')");
            Harness.Exec("insert into sms_ConsumerAddress (ID,ConsumerID,Province,City,Town) values (5,'C1','33','3301','330106')");
            Harness.Exec("insert into sys_addressCode (id,name) values ('33','浙江省'),('3301','杭州市'),('330106','西湖区')");
            Harness.Exec("insert into sys_code (Code,Text) values ('116','Install'),('735','Leak'),('731','Dispatched')");
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName) values ('ORG01','West Point')");
            // Each entry is "id,status,worker": WO1 is 731 for W100, WO2 is 731 for W200, WO3 is
            // 613 and WO4 is 617, both for W100.
            foreach (var o in new[] { "WO1,731,W100", "WO2,731,W200", "WO3,613,W100", "WO4,617,W100" })
            {
                var p = o.Split(',');
                Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,ConsumerAddressId,Status,WorkerID,ServiceType,RepairType,ServicePoint,DistributeDate) values (@0,'C1',5,@1,@2,'116','735','ORG01',@3)",
                    p[0], p[1], p[2], DateTime.Now);
            }
        }

        private Answer Get(string query) => Harness.Get(new WorkReceiveHandler(), query + "&token=" + token);

        [Fact]
        public void TechnicianOpensDispatchedOrders()
        {
            var orders = Get("api=GetWorkReceive").Json["data"];
            // Only WO1 is both in status 731 and assigned to W100.
            Assert.Equal("WO1", (string)orders.Single()["WorkOrderID"]);
            // Codes come back as their sys_code text.
            Assert.Equal("Install", (string)orders[0]["ServiceType"]);
            Assert.Equal("Li", (string)orders[0]["Name"]);

            var detail = Get("api=GetWorkReceiveDetails&WorkOrderID=WO1").Json["data"];
            Assert.Equal("Leak", (string)detail["RepairType"]);
            Assert.Equal("West Point", (string)detail["ServicePoint"]);
            // City is the address-code name for 3301; Zone is not filled.
            Assert.Equal("杭州市", (string)detail["City"]);
            Assert.Null((string)detail["Zone"]);
            Assert.Equal("Dispatched", (string)detail["Status"]);
        }

        [Fact]
        public void EachDetailKeyOpensOnlyItsStage()
        {
            // GetWorkCompleteDetails opens the 613 order and GetCompleteWorkDetails opens the 617
            // order.
            Assert.Equal("WO3", (string)Get("api=GetWorkCompleteDetails&WorkOrderID=WO3").Json["data"]["WorkOrderID"]);
            Assert.Equal("WO4", (string)Get("api=GetCompleteWorkDetails&WorkOrderID=WO4").Json["data"]["WorkOrderID"]);
            // The receive view refuses another stage's order.
            Assert.Equal("id有误", (string)Get("api=GetWorkReceiveDetails&WorkOrderID=WO3").Json["msg"]);
            Assert.Equal("id有误", (string)Get("api=GetCompleteWorkDetails&WorkOrderID=WO3").Json["msg"]);
            // The receive view also refuses a 731 order that belongs to another worker.
            Assert.Equal("id有误", (string)Get("api=GetWorkReceiveDetails&WorkOrderID=WO2").Json["msg"]);
        }
    }
}
