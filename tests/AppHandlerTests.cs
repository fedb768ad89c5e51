/*
 * Exercises AppHandler end to end against the shared test database: app version lookup, the
 * company hotline, call-record pushes, a technician's message inbox, position reporting and
 * work-order track keeping, and the internal worker-code hook. The constructor signs in as
 * technician W100 and empties every table the tests touch, so each test starts from known rows.
 * The token from that sign-in is passed on the query string to the endpoints that act on the
 * signed-in technician's own messages and position.
 */
using System;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// xUnit runs tests sharing a collection one at a time, which these tests rely on because they
    /// clear and count rows in one shared database.
    /// </summary>
    [Collection("db")]
    public class AppHandlerTests
    {
        /// <summary>
        /// Session token for technician W100, required by the GetMsgList, View, Delete and
        /// UpdateLocation calls.
        /// </summary>
        private readonly string token;

        public AppHandlerTests()
        {
            token = Harness.SignIn("W100", "ORG01");
            // Emptying these tables first keeps the row counts asserted below exact.
            Harness.Clear("sys_AppUpdates", "AppMsg", "sms_CallInfoList", "sms_Consumer", "sms_ConsumerInformation", "sms_workerLocation", "sms_WorkOrder", "app_error_log");
        }

        [Fact]
        public void AppFindsItsNewestVersionAndTheHotline()
        {
            // Each entry is AppID and the three version parts; the joined Version column is built
            // from the parts in Exec's last argument.
            foreach (var v in new[] { "app1,1,2,0", "app1,1,3,1", "app1,1,10,0", "app2,9,0,0" })
            {
                var p = v.Split(',');
                Harness.Exec("insert into sys_AppUpdates (AppID,Version1,Version2,Version3,Version) values (@0,@1,@2,@3,@4)", p[0], p[1], p[2], p[3], p[1] + "." + p[2] + "." + p[3]);
            }
            // Asking from 1.2.5 must yield 1.10.0, not 1.3.1, so versions compare part by part as
            // numbers: as text "1.10.0" sorts before "1.3.1". App2's 9.0.0 is ignored because its
            // AppID differs.
            var update = Harness.Get(new AppHandler(), "api=update&version=1.2.5&appid=app1").Json;
            Assert.Equal("1.10.0", (string)update["data"]["Version"]);
            var current = Harness.Get(new AppHandler(), "api=update&version=1.10.0&appid=app1");
            // A client already on the newest version gets status 417 with the failure message
            // instead of update data.
            Assert.Equal(417, current.Status);
            Assert.Equal("操作失败", (string)current.Json["msg"]);

            var tel = Harness.Get(new AppHandler(), "api=companytel").Json;
            Assert.Equal("ol-partner-key", (string)tel["data"]["OLKey"]);
        }

        [Fact]
        public void TelephonyPushesCallRecords()
        {
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile) values ('C1','Li','13800000001')");
            // The destination matches consumer C1's mobile, so the call is stored with source
            // "customer" and a Source 'call' information row is linked to C1.
            var call = Harness.Post(new AppHandler(), "api=calllist", "{\"Source\":\"8001\",\"Destination\":\"13800000001\",\"StartTime\":\"2024-05-01 10:00:00\","
                + "\"AnswerTime\":\"2024-05-01 10:00:05\",\"EndTime\":\"2024-05-01 10:01:00\",\"Duration\":\"60\",\"BillableSeconds\":\"55\",\"Disposition\":\"ANSWERED\"}", "application/json");
            Assert.Equal("{\"code\":0,\"msg\":\"成功\"}", call.Body);
            Assert.Equal("customer", Harness.Scalar<string>("select CallInfoSource from sms_CallInfoList where Destination='13800000001' and Duration=60"));
            Assert.Equal("C1", Harness.Scalar<string>("select ConsumerID from sms_ConsumerInformation where Mobile='13800000001' and Source='call'"));

            // customerData is kept as UniqueID; this push is stored with source "worker" and also
            // writes exactly one app_error_log row for VCallList.
            var vcall = Harness.Post(new AppHandler(), "api=vcall", "{\"bindId\":\"B9\",\"callerNumber\":\"13900000009\",\"calleeNumber\":\"13800000001\","
                + "\"startCallTime\":\"2024-05-01 11:00:00\",\"endTime\":\"2024-05-01 11:02:00\",\"callerDuration\":\"120\",\"customerData\":\"WO1\"}", "application/json");
            Assert.Equal("{\"code\":0,\"msg\":\"成功\"}", vcall.Body);
            Assert.Equal("worker", Harness.Scalar<string>("select CallInfoSource from sms_CallInfoList where bindId='B9' and UniqueID='WO1'"));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from app_error_log where targetpage='VCallList'"));

            // An empty body is answered with code 1 rather than an error.
            Assert.Equal("{\"code\":1,\"msg\":\"暂无数据\"}", Harness.Post(new AppHandler(), "api=calllist", "", "application/json").Body);
        }

        [Fact]
        public void TechnicianReadsAndClearsMessages()
        {
            // Two messages belong to W100, dated yesterday and now; W999's row checks that other
            // technicians' messages stay out of reach.
            Harness.Exec("insert into AppMsg (WorkerCode,Title,CreateDate) values ('W100','old',@0),('W100','new',@1),('W999','other',@1)", DateTime.Now.AddDays(-1), DateTime.Now);
            // With pageSize 1 the total still counts both of W100's messages, while rows holds
            // only the newest.
            var list = Harness.Get(new AppHandler(), "api=GetMsgList&pageSize=1&pageNum=1&token=" + token).Json["data"];
            Assert.Equal(2, (int)list["total"]);
            Assert.Equal("new", (string)list["rows"][0]["Title"]);
            var id = (int)list["rows"][0]["ID"];

            // View marks the message read, Delete removes it, and deleting it again fails because
            // the ID no longer exists.
            Assert.Equal("1", (string)Harness.Post(new AppHandler(), "api=View&token=" + token, "ID=" + id).Json["status"]);
            Assert.True(Harness.Scalar<bool>("select IsView from AppMsg where ID=@0", id));
            Assert.Equal("1", (string)Harness.Post(new AppHandler(), "api=Delete&token=" + token, "ID=" + id).Json["status"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from AppMsg where ID=@0", id));
            Assert.Equal("操作失败", (string)Harness.Post(new AppHandler(), "api=Delete&token=" + token, "ID=" + id).Json["msg"]);
            // another technician's message is neither read nor deleted
            var other = Harness.Scalar<int>("select ID from AppMsg where WorkerCode='W999'");
            Assert.Equal("操作失败", (string)Harness.Post(new AppHandler(), "api=View&token=" + token, "ID=" + other).Json["msg"]);
            Assert.Equal("操作失败", (string)Harness.Post(new AppHandler(), "api=Delete&token=" + token, "ID=" + other).Json["msg"]);
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from AppMsg where WorkerCode='W999' and IsView=0"));
        }

        /// <summary>
        /// Posts a form-encoded position for the given technician with a fixed accuracy of 5; Type
        /// selects plain position reporting (1) or work-order track keeping (2).
        /// </summary>
        private static Answer Locate(string token, string type, string lng, string lat, string speed = "0") =>
            Harness.Post(new AppHandler(), "api=UpdateLocation&token=" + token, "Type=" + type + "&Lng=" + lng + "&Lat=" + lat + "&Speed=" + speed + "&accuracy=5");

        [Fact]
        public void TechnicianAppReportsItsPosition()
        {
            // The first report returns "1" and copies Lng onto W100's sms_worker row; the third
            // identical report returns "2", and three reports leave only two location rows.
            Assert.Equal("1", (string)Locate(token, "1", "120.1", "30.2").Json["data"]);
            Assert.Equal("120.1", Harness.Scalar<string>("select Lng from sms_worker where WorkerCode='W100'"));
            Locate(token, "1", "120.1", "30.2");
            Assert.Equal("2", (string)Locate(token, "1", "120.1", "30.2").Json["data"]);
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_workerLocation"));

            // An empty longitude is rejected with a coordinate error message.
            Assert.Equal("经纬度数据异常", (string)Locate(token, "2", "", "30.2").Json["msg"]);
        }

        [Fact]
        public void WorkOrderTrackSkipsJumpsAndKeepsStays()
        {
            // Type 2 keeps a track: the first point of the day is added, a point within 60 m updates the
            // stay, a jump over 10 km within 5 minutes is ignored, a move to another address adds a point.
            Locate(token, "2", "120.10000", "30.20000");
            // A point 0.0001 degrees away counts as the same stay and updates it rather than
            // adding a row.
            Locate(token, "2", "120.10010", "30.20010");
            // Backdating the stored rows by two minutes puts the next report inside the
            // five-minute window, so the jump of more than 100 km is ignored and returns "0".
            Harness.Exec("update sms_workerLocation set CreateDate=@0,UpdateDate=@0", DateTime.Now.AddMinutes(-2));
            Assert.Equal("0", (string)Locate(token, "2", "121.5", "31.2").Json["data"]);
            // Registers a named place at 120.105, 30.2, so the next report, about 480 m east,
            // resolves to a different address and adds a second track point.
            Stubs.QQMap.QQMapService.AddPlace("Wensan Road", 120.105, 30.2, "浙江省", "杭州市", "西湖区");
            Locate(token, "2", "120.10500", "30.20000");
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_workerLocation where Type='2'"));
            // The new point's StrMoveTime starts with the two-minute figure produced by the
            // backdating above.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_workerLocation where Lng='120.10500' and StrMoveTime like '2分钟%'"));
        }

        [Fact]
        public void InternalHookMovesOrdersFromWorkerNumberToCode()
        {
            // Only WO1 and WO2 should end up under W100 after the hook; WO3's worker X is left as
            // it is.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,WorkerID) values ('WO1','NW100'),('WO2','W100'),('WO3','X')");
            // the hook is called on the server itself (a request from 127.0.0.1)
            Assert.Equal("1", (string)Harness.Post(new AppHandler(), "api=test", "", verb: "GET").Json["data"]);
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_WorkOrder where WorkerID='W100'"));
            // The payment notify endpoint answers 200 with an empty body.
            var notify = Harness.Get(new AppHandler(), "api=payNotify");
            Assert.Equal(200, notify.Status);
            Assert.Equal("", notify.Body);
        }
    }
}
