/*
 * Exercises AlarmTaskHandler through its list, detail, confirm, booking and submit APIs against a
 * shared database. The constructor signs in worker W100 of ORG01, passes the alarm, consumer,
 * code, log and work order tables to Harness.Clear, and seeds consumer C1, three status texts and
 * order AT1 in status 731 owned by W100. Each test adds rows with Task or Harness.Exec, calls the
 * handler with Harness.Get or Harness.Post carrying the stored token, and then checks the JSON
 * reply and the rows left in the tables. Several assertions rely on AT1 still being in 731 when
 * the test starts.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Sharing the xUnit "db" collection keeps this class from running in parallel with other
    /// classes in that collection that use the same tables.
    /// </summary>
    [Collection("db")]
    public class AlarmTaskHandlerTests
    {
        /// <summary>
        /// Token from signing in as W100 of ORG01; every request adds it, so the handler resolves
        /// the caller as that worker.
        /// </summary>
        private readonly string token;

        /// <summary>
        /// xUnit creates a new instance for every test, so the sign-in, reset and seed below run
        /// before each test and no test sees rows another one added.
        /// </summary>
        public AlarmTaskHandlerTests()
        {
            token = Harness.SignIn("W100", "ORG01");
            Harness.Clear("sms_AlarmTask", "sms_Consumer", "sms_ConsumerAddress", "sys_code", "sms_serviceLog", "sms_WorkOrderInfo", "sms_WorkOrderProducts",
                "sms_DeviceRecord", "sms_WorkOrder", "sms_WorkOrderMaterials", "sms_CallInfoList");
            // C1's Tel is the same number later inserted as an answered call's Destination, which
            // is why the detail test expects it in the phone list.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Tel) values ('C1','Li','13800000001','057188880000')");
            // These texts are what the detail reply shows for a status code; AT1's 731 comes back
            // as Confirmed.
            Harness.Exec("insert into sys_code (Code,Text) values ('613','Booked'),('731','Confirmed'),('617','Done')");
            Task("AT1", "731", "W100", null);
        }

        private static void Task(string id, string status, string worker, string dispatcher) =>
            Harness.Exec("insert into sms_AlarmTask (WorkOrderID,ConsumerID,DeviceNo,Status,WorkerID,DispatchWorkerID,ReceivePoint,AppointedTime) values (@0,'C1','D1',@1,@2,@3,'ORG01',@4)",
                id, status, worker, dispatcher, DateTime.Now);

        /// <summary>
        /// Calls a list API sorted by WorkOrderID and keeps only the order IDs, so assertions
        /// compare ordered arrays.
        /// </summary>
        private string[] List(string api) =>
            Harness.Get(new AlarmTaskHandler(), "api=" + api + "&sortWord=WorkOrderID&token=" + token).Json["data"].Select(r => (string)r["WorkOrderID"]).ToArray();

        [Fact]
        public void TechnicianListsAndOpensHisAlarmOrders()
        {
            // One order per list: AT2 (613) joins AT1 (731) for W100, AT3 is done (617), AT4 has
            // no worker (608), AT5 belongs to W200 with W100 as dispatcher, and AT6 is in 731 but
            // owned by W200.
            Task("AT2", "613", "W100", null);
            Task("AT3", "617", "W100", null);
            Task("AT4", "608", null, null);
            Task("AT5", "787", "W200", "W100");
            Task("AT6", "731", "W200", null);
            // The open list holds W100's 731 and 613 orders in ID order; AT6 has the same status
            // but another worker and is not expected.
            Assert.Equal(new[] { "AT1", "AT2" }, List("GetAlarmTaskList"));
            Assert.Equal(new[] { "AT3" }, List("GetCompleteAlarmTaskList"));
            Assert.Equal(new[] { "AT4" }, List("GetDistributeOrder"));
            Assert.Equal(new[] { "AT5" }, List("GetDistributeOrderAgain"));

            // A product line for AT1 and an answered call to C1's Tel give the detail reply its
            // products and its second phone.
            Harness.Exec("insert into sms_WorkOrderProducts (BillNo,GoodNo,Name) values ('AT1','M1','RO-1')");
            Harness.Exec("insert into sms_CallInfoList (Destination,Disposition,EndTime) values ('057188880000','ANSWERED',@0)", DateTime.Now);
            var detail = Harness.Get(new AlarmTaskHandler(), "api=GetAlarmTaskDetail&WorkOrderID=AT1&token=" + token).Json["data"];
            Assert.Equal("Confirmed", (string)detail["WorkOrder"]["Status"]);
            Assert.Equal("0", (string)detail["IsFinished"]);
            Assert.Equal("RO-1", (string)detail["WorkOrderProducts"][0]["Name"]);
            // The expected phones are the consumer's Mobile, then Tel, then two empty entries.
            Assert.Equal(new[] { "13800000001", "057188880000", "", "" }, detail["Mobile"].Select(m => (string)m["Phone"]).ToArray());

            Assert.Equal("工单信息异常", (string)Harness.Get(new AlarmTaskHandler(), "api=GetAlarmTaskDetail&WorkOrderID=AT9&token=" + token).Json["msg"]);
        }

        [Fact]
        public void TechnicianConfirmsBooksAndClosesAnAlarmOrder()
        {
            // Moving AT1 back to 608 gives ConfirmAlarmWorkOrder something to confirm; the check
            // expects status 731 with WorkerConfirmTime now set.
            Harness.Exec("update sms_AlarmTask set Status='608' where WorkOrderID='AT1'");
            Assert.Equal("1", (string)Harness.Get(new AlarmTaskHandler(), "api=ConfirmAlarmWorkOrder&WorkOrderID=AT1&token=" + token).Json["status"]);
            Assert.Equal("731", Harness.Scalar<string>("select Status from sms_AlarmTask where WorkerConfirmTime is not null"));

            // The booking sends date, time slot and remark as form fields and is expected to leave
            // AT1 in 613 with WorkerAppointDate and WorkerTimeSlot stored.
            var booked = Harness.Post(new AlarmTaskHandler(), "api=ReceiveAlarmWorkOrder&token=" + token, "WorkOrderID=AT1&AppointDate=2024-06-01&TimeSlot=08:00-10:00&Remark=call first");
            Assert.Equal("1", (string)booked.Json["status"]);
            Assert.Equal("2024-06-01", Harness.Scalar<string>("select WorkerAppointDate from sms_AlarmTask where Status='613' and WorkerTimeSlot='08:00-10:00'"));

            // One info item of type 727 for AT1; its generated ID is read back so the submitted
            // msg can point at it.
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,RowId,TypeCode,Title) values ('AT1','R1','727','Serial')");
            var item = Harness.Scalar<int>("select ID from sms_WorkOrderInfo");
            // msg is a JSON array of {ID, Content}; submitting is expected to fill Content, set
            // 617 and stamp FinishDate.
            var done = Harness.Post(new AlarmTaskHandler(), "api=SubmitWorkInfo&token=" + token, "WorkOrderID=AT1&remark=fixed&msg=[{\"ID\":" + item + ",\"Content\":\"SN-1\"}]");
            Assert.Equal("1", (string)done.Json["status"]);
            Assert.Equal("SN-1", Harness.Scalar<string>("select Content from sms_WorkOrderInfo"));
            Assert.Equal("617", Harness.Scalar<string>("select Status from sms_AlarmTask where FinishDate is not null"));
            // Confirm, booking and submit together are expected to leave four sms_serviceLog rows
            // for AT1.
            Assert.Equal(4, Harness.Scalar<int>("select count(*) from sms_serviceLog where WorkOrderID='AT1'"));

            // A finished order (617) refuses a new appointment with the message checked below.
            var again = Harness.Post(new AlarmTaskHandler(), "api=ReceiveAlarmWorkOrder&token=" + token, "WorkOrderID=AT1&AppointDate=2024-06-02");
            Assert.Equal("工单已完工，请勿重新预约", (string)again.Json["msg"]);
        }

        [Fact]
        public void AlarmOrderStepsAnswerTheirFailures()
        {
            // An unknown ID and a missing WorkOrderID answer with different messages.
            Assert.Equal("工单信息异常", (string)Harness.Get(new AlarmTaskHandler(), "api=ConfirmAlarmWorkOrder&WorkOrderID=AT9&token=" + token).Json["msg"]);
            Assert.Equal("工单号不可为空！", (string)Harness.Get(new AlarmTaskHandler(), "api=ConfirmAlarmWorkOrder&token=" + token).Json["msg"]);
            Assert.Equal("工单信息异常", (string)Harness.Post(new AlarmTaskHandler(), "api=ReceiveAlarmWorkOrder&token=" + token, "WorkOrderID=AT9&AppointDate=2024-06-02").Json["msg"]);
            // An item of another order is refused and nothing is completed.
            var wrong = Harness.Post(new AlarmTaskHandler(), "api=SubmitWorkInfo&token=" + token, "WorkOrderID=AT1&msg=[{\"ID\":999,\"Content\":\"x\"}]");
            Assert.Equal("工单信息有误，请刷新后重试", (string)wrong.Json["msg"]);
            // An empty msg array is refused with its own message, apart from the unknown-item case
            // above.
            Assert.Equal("工单信息不可为空", (string)Harness.Post(new AlarmTaskHandler(), "api=SubmitWorkInfo&token=" + token, "WorkOrderID=AT1&msg=[]").Json["msg"]);
            // AT1 is still in the 731 set by the constructor, so neither refused submit changed
            // it.
            Assert.Equal("731", Harness.Scalar<string>("select Status from sms_AlarmTask where WorkOrderID='AT1'"));
        }
    }
}
