using System;
using System.Linq;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class WorkOrderHandlerTests
    {
        private readonly string token;

        public WorkOrderHandlerTests()
        {
            token = Harness.SignIn("W100", "ORG01");
            Harness.Clear("sms_WorkOrder", "sms_AlarmTask", "sms_Consumer", "sms_ConsumerAddress", "sys_code", "sms_serviceLog", "sms_WorkOrderProducts", "sms_WorkOrderMaterials");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile) values ('C1','Li','13800000001')");
            Harness.Exec("insert into sys_code (Code,Text) values ('613','Booked'),('731','Confirmed'),('617','Done')");
        }

        private static void Order(string id, string status, string worker) =>
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,WorkerID,ServicePoint,Priority,AppointedTime) values (@0,'C1',@1,@2,'ORG01',0,@3)", id, status, worker, DateTime.Now);

        private Answer Get(string query) => Harness.Get(new WorkOrderHandler(), query + "&token=" + token);

        [Fact]
        public void TechnicianSeesHisCountsListsAndDetail()
        {
            Order("WS1", "731", "W100");
            Order("WS2", "731", "W100");
            Order("WS3", "613", "W100");
            Order("WS4", "617", "W100");
            Order("WS5", "731", "W200");
            var counts = Get("api=GetWorkTypeCount").Json["data"];
            Assert.Equal(2, (int)counts["731"]);
            Assert.Equal(1, (int)counts["613"]);
            Assert.Equal(3, (int)counts["999"]);

            var list = Get("api=GetWorkComplete&sortWord=WorkOrderID&sort=0").Json["data"];
            Assert.Equal(new[] { "WS1", "WS2", "WS3" }, list["rows"].Select(r => (string)r["WorkOrderID"]).OrderBy(i => i).ToArray());

            var detail = Get("api=GetWorkOrderDetail&WorkOrderID=WS3").Json["data"];
            Assert.Equal("Li", (string)detail["Name"]);
            Assert.Equal("Booked", (string)detail["StatusName"]);
            Assert.Equal("工单号不可为空！", (string)Get("api=GetWorkOrderDetail").Json["msg"]);
        }

        [Fact]
        public void WorkerConfirmsHisOrder()
        {
            Order("WS1", "731", "W100");
            Assert.Equal("1", (string)Get("api=ConfirmWorkOrder&WorkOrderID=WS1").Json["status"]);
            Assert.NotNull(Harness.Scalar<DateTime?>("select WorkerConfirmTime from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_serviceLog where WorkOrderID='WS1' and OperateType='Confirm'"));
            Assert.Equal("工单已确认接单", (string)Get("api=ConfirmWorkOrder&WorkOrderID=WS1").Json["msg"]);
            Assert.Equal("工单号不可为空！", (string)Get("api=ConfirmWorkOrder").Json["msg"]);
        }
    }
}
