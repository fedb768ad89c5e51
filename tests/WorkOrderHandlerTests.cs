using System;
using System.Linq;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Every test class placed in the xUnit collection named "db" runs one at a time with the
    /// others in it, so no two of these tests write to the shared tables at once.
    /// </summary>
    [Collection("db")]
    public class WorkOrderHandlerTests
    {
        /// <summary>
        /// Holds the sign-in token for worker W100, and the Get and Post helpers add it to each
        /// call. Tests that seed orders for W100 and expect them back, or expect W100 to be
        /// recorded as the actor, depend on this token.
        /// </summary>
        private readonly string token;

        /// <summary>
        /// xUnit makes a new instance for each [Fact], so this setup runs before every test. Each
        /// test starts with the signed-in token, consumer C1 and the three status texts.
        /// </summary>
        public WorkOrderHandlerTests()
        {
            token = Harness.SignIn("W100", "ORG01");
            // These are the tables the setup seeds or that most tests read. Tests that use other
            // tables pass them to Clear themselves before inserting.
            Harness.Clear("sms_WorkOrder", "sms_AlarmTask", "sms_Consumer", "sms_ConsumerAddress", "sys_code", "sms_serviceLog", "sms_WorkOrderProducts", "sms_WorkOrderMaterials");
            // Consumer C1 is named Li and has mobile 13800000001. Several tests assert these exact
            // values, for example the detail name, the questionnaire mobile and the call
            // destination.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile) values ('C1','Li','13800000001')");
            // The texts Booked, Confirmed and Done are what StatusName lookups return for 613, 731
            // and 617. The detail assertion on WS3 expects "Booked".
            Harness.Exec("insert into sys_code (Code,Text) values ('613','Booked'),('731','Confirmed'),('617','Done')");
        }

        private static void Order(string id, string status, string worker) =>
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,WorkerID,ServicePoint,Priority,AppointedTime) values (@0,'C1',@1,@2,'ORG01',0,@3)", id, status, worker, DateTime.Now);

        /// <summary>
        /// Appends the token with a leading '&amp;', so query must already start with "api=..." and
        /// must not include it. Each call gets a fresh WorkOrderHandler, so no handler state
        /// carries over between calls.
        /// </summary>
        private Answer Get(string query) => Harness.Get(new WorkOrderHandler(), query + "&token=" + token);

        /// <summary>
        /// With this seed, status 731 counts WS1 and WS2 (2), and 613 counts WS3 (1). Key 999 comes
        /// out as 3, which is 2 + 1. WS4 (617) and WS5 (worker W200) are left out of every count
        /// asserted here.
        /// </summary>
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

            // Only the three open W100 orders come back, with neither the finished WS4 nor W200's
            // WS5. The IDs are sorted locally so that the assertion does not depend on the order
            // the server returns.
            var list = Get("api=GetWorkComplete&sortWord=WorkOrderID&sort=0").Json["data"];
            Assert.Equal(new[] { "WS1", "WS2", "WS3" }, list["rows"].Select(r => (string)r["WorkOrderID"]).OrderBy(i => i).ToArray());

            // The detail joins the order to its consumer and its status text: Name "Li" comes from
            // C1 and StatusName "Booked" from code 613. A call without WorkOrderID answers with a
            // message instead of data.
            var detail = Get("api=GetWorkOrderDetail&WorkOrderID=WS3").Json["data"];
            Assert.Equal("Li", (string)detail["Name"]);
            Assert.Equal("Booked", (string)detail["StatusName"]);
            Assert.Equal("工单号不可为空！", (string)Get("api=GetWorkOrderDetail").Json["msg"]);

            // the customer's products and materials come in data
            Harness.Clear("sms_consumerProduct", "sms_consumerMaterial");
            // GetConsumerProduct is keyed by order, yet it finds C1's product through the order's
            // ConsumerID. Single() also asserts that exactly one row comes back.
            Harness.Exec("insert into sms_consumerProduct (ConsumerID,ProductName) values ('C1','Purifier')");
            Harness.Exec("insert into sms_consumerMaterial (ConsumerID,MaterialCode,SerialNum) values ('C1','M9','S9')");
            Assert.Equal("Purifier", (string)Get("api=GetConsumerProduct&WorkOrderID=WS3").Json["data"].Single()["ProductName"]);
            // Materials are looked up by serial number together with consumer. The S9/C1 pair
            // matches the one seeded row.
            Assert.Equal("M9", (string)Get("api=GetConsumerMaterial&SerialNum=S9&ConsumerID=C1").Json["data"].Single()["MaterialCode"]);
        }

        /// <summary>
        /// The first confirm returns status "1", stamps WorkerConfirmTime and writes exactly one
        /// Confirm line to sms_serviceLog. The repeat is answered with the already-confirmed
        /// message rather than a second confirmation.
        /// </summary>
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

        /// <summary>
        /// Unlike Get, the token travels in the query string while body is sent as the form. The
        /// handler is expected to read api and its parameters from the posted body.
        /// </summary>
        private Answer Post(string body) => Harness.Post(new WorkOrderHandler(), "token=" + token, body);

        /// <summary>
        /// W100 becomes station leader, W200 is an active worker in ORG01, and WD1 and WD2 are both
        /// at 608 but in different service points. WD1 alone is marked as prepared by W100.
        /// </summary>
        [Fact]
        public void LeaderDispatchesAnOrderToAWorker()
        {
            Harness.Exec("update sms_worker set IsStationLeader=1 where WorkerCode='W100'");
            Harness.Exec("insert into sms_worker (WorkerCode,WorkerNo,WorkerName,OrganizeName,UseStatus) values ('W200','N200','Zhang','ORG01',1)");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,ServicePoint,Priority) values ('WD1','C1','608','ORG01',0),('WD2','C1','608','ORG02',0)");
            Harness.Exec("update sms_WorkOrder set PrepareWorkerID='W100' where WorkOrderID='WD1'");
            // Each of the four list calls returns WD1 and nothing else. WD2, which sits at ORG02,
            // never shows up in the leader's lists.
            foreach (var api in new[] { "GetDistributeOrder", "GetWorkForeign", "GetWorkCompleteYuPai", "GetForeignDistributeOrder" })
                Assert.Equal("WD1", (string)Get("api=" + api + "&pageSize=10&pageNum=1").Json["data"]["rows"].Single()["WorkOrderID"]);
            // W200 is the first worker offered for WD1 when the service point is given. Without
            // ServicePoint the call refuses and asks for a service point first.
            Assert.Equal("W200", (string)Get("api=GetWorkerList&WorkOrderID=WD1&ServicePoint=ORG01").Json["data"]["WorkerList"][0]["WorkerCode"]);
            // Dispatching writes three fields in one step: WorkerID W200, status 731, and
            // DispatchWorkerID W100, the signed-in leader who made the assignment.
            Assert.Equal("分配成功！", (string)Get("api=DistributeWorker&WorkOrderID=WD1&WorkCode=W200").Json["msg"]);
            Assert.Equal("W200|731|W100", Harness.Scalar<string>("select concat(WorkerID,'|',Status,'|',DispatchWorkerID) from sms_WorkOrder where WorkOrderID='WD1'"));
            Assert.Equal("请先选择服务网点", (string)Get("api=GetWorkerList&WorkOrderID=WD1").Json["msg"]);
        }

        [Fact]
        public void TechnicianChecksInAndSubmitsTheServiceForm()
        {
            // sys_config supplies the allowed check-in distance, here 500.
            Harness.Clear("sms_WorkOrderLoactionApply", "sms_WorkOrderInfo", "sys_config");
            Harness.Exec("insert into sys_config (SettingCode,SettingValue) values ('locationDistance','500')");
            Order("WS1", "731", "W100");
            // The reported distance of 800 is above the configured 500. The check-in is still
            // accepted with the success message, but it is stored with LocationResult "0" for W100
            // on WS1.
            Assert.Equal("打卡成功！", (string)Post("api=SubmitLoactionInfo&WorkOrderID=WS1&lat=31.2&lng=121.4&Address=Here&status=1&distance=800").Json["msg"]);
            Assert.Equal("0", Harness.Scalar<string>("select LocationResult from sms_WorkOrderLoactionApply where WorkOrderID='WS1' and WorkerCode='W100'"));
            // The form row is seeded directly, and its auto-assigned ID is read back because
            // SubWorkInfoMsg addresses rows by ID.
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,RowId,TypeCode,Title) values ('WS1','R1','727','Body code')");
            var id = Harness.Scalar<int>("select ID from sms_WorkOrderInfo where WorkOrderID='WS1'");
            // msg is a JSON array of {ID, Content}, and each Content is written to the row with
            // that ID; here "SN9" lands in the seeded row. An ID of 0 matches no row and yields
            // the refresh-and-retry message.
            Assert.Equal("1", (string)Get("api=SubWorkInfoMsg&WorkOrderID=WS1&Remark=done&msg=[{\"ID\":\"" + id + "\",\"Content\":\"SN9\"}]").Json["status"]);
            Assert.Equal("SN9", Harness.Scalar<string>("select Content from sms_WorkOrderInfo where ID=@0", id));
            Assert.Equal("工单信息有误，请刷新后重试", (string)Get("api=SubWorkInfoMsg&WorkOrderID=WS1&msg=[{\"ID\":\"0\"}]").Json["msg"]);
            // A posted body that is only the api name lacks the order and location fields, so the
            // incomplete-information message comes back.
            Assert.Equal("基本信息不全,请重新提交！", (string)Post("api=SubmitLoactionInfo").Json["msg"]);
        }

        /// <summary>
        /// WS1 owes 12.5, is unpaid and has bill PB1. Creating the payment QR code stores a
        /// PayOrderNum containing "WS1" and returns status "1".
        /// </summary>
        [Fact]
        public void TechnicianCollectsPaymentAndFinishes()
        {
            Harness.Clear("sys_WXPushRecord");
            Order("WS1", "731", "W100");
            Harness.Exec("update sms_WorkOrder set GetUserFee=12.5,IsPay=0,PayBillNo='PB1' where WorkOrderID='WS1'");
            Assert.Equal("1", (string)Get("api=GetPayList&WorkOrderID=WS1").Json["status"]);
            var pay = Harness.Http("/API/WorkOrderHandler.ashx?api=QRCodePay&WorkOrderID=WS1&token=" + token);
            Assert.Contains("WS1", Harness.Scalar<string>("select PayOrderNum from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("1", (string)pay.Json["status"]);
            // GetIsPay reports IsPay False and bill PB1, so issuing the QR code alone does not
            // mark the order paid.
            var isPay = Get("api=GetIsPay&WorkOrderID=WS1").Json["data"];
            Assert.Equal("False|PB1", isPay["IsPay"] + "|" + isPay["PayBillNo"]);
            // Finishing with a rating, a signature and an empty orderList moves WS1 to 617.
            Assert.Equal("完成工单成功！", (string)Get("api=FinishOrder&WorkOrderID=WS1&UserRate=5&UserSign=s.png&orderList=[]").Json["msg"]);
            Assert.Equal("617", Harness.Scalar<string>("select Status from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("工单号不可为空！", (string)Get("api=GetPayList").Json["msg"]);
            // An order with GetUserFee 0 is refused by QRCodePay with the
            // wrong-order-or-zero-amount message.
            Order("WS2", "731", "W100");
            Harness.Exec("update sms_WorkOrder set GetUserFee=0 where WorkOrderID='WS2'");
            Assert.Equal("工单信息有误或支付金额为零", Msg(Harness.Http("/API/WorkOrderHandler.ashx?api=QRCodePay&WorkOrderID=WS2&token=" + token)));

            // with virtual numbers bound by the plain service, a rejected order keeps its binding when finished
            Harness.Clear("sms_VirtualMobileBind");
            // WS7 is rejected and has a bound virtual number. With the VirtualMobile setting
            // "true" only for the duration of the action, finishing still succeeds, and the check
            // after it shows isbind is still 1.
            Order("WS7", "731", "W100");
            Harness.Exec("update sms_WorkOrder set IsReject=1 where WorkOrderID='WS7'");
            Harness.Exec("insert into sms_VirtualMobileBind (WorkOrderID,isbind) values ('WS7',1)");
            Harness.WithSettings(s => s.VirtualMobile = "true", () => Assert.Equal("完成工单成功！", Msg(Get("api=FinishOrder&WorkOrderID=WS7&orderList=[]"))));
            Assert.Equal(1, Harness.Scalar<int>("select isbind from sms_VirtualMobileBind where WorkOrderID='WS7'"));
        }

        [Fact]
        public void TechnicianSuspendsAndResumesAnOrder()
        {
            // The pending-reason list returns status "1" even with no order given.
            Harness.Clear("sms_PendingApply");
            Order("WS1", "731", "W100");
            Assert.Equal("1", (string)Get("api=GetPendingReason").Json["status"]);
            // Pausing sets Status 614 and copies Reason into PendingType. Remark is stored with
            // the "备注:" prefix in front, so "wait" becomes "备注:wait". One sms_PendingApply row for
            // R1 is also written.
            Assert.Equal("操作成功！", (string)Post("api=PausedWorkOrder&WorkOrderID=WS1&Reason=R1&Remark=wait").Json["msg"]);
            Assert.Equal("614|R1|备注:wait", Harness.Scalar<string>("select concat(Status,'|',PendingType,'|',PendingApplyRemark) from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_PendingApply where WorkOrderID='WS1' and Reason='R1'"));
            Assert.Equal("WS1", (string)Get("api=GetPendingApply&pageSize=10&pageNum=1").Json["data"]["rows"][0]["WorkOrderID"]);
            // Once WS1 is at 614, a second pause is refused as not in a pausable state.
            Assert.Equal("工单非可挂起状态", (string)Post("api=PausedWorkOrder&WorkOrderID=WS1&Reason=R1").Json["msg"]);
            // The order ID is passed as ID. The resumed order goes to 613, not back to the 731 it
            // had before the pause, and a second resume fails.
            Assert.Equal("操作成功！", (string)Post("api=RecoveryPendingApply&ID=WS1").Json["msg"]);
            Assert.Equal("613", Harness.Scalar<string>("select Status from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("撤销失败,请稍后重试！", (string)Post("api=RecoveryPendingApply&ID=WS1").Json["msg"]);
        }

        [Fact]
        public void WorkerCreatesAnAfterSalesOrderBySerial()
        {
            // gc_WorkOrder holds the after-sales orders that CreateOrder writes. Finished order
            // WS1 carries device code SN1, and GetWorkOrderBySerialNum returns it under the
            // lower-case key workorderid.
            Harness.Clear("gc_WorkOrder", "gc_WorkOrderWorkerMembers");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,DeviceCode) values ('WS1','C1','617','SN1')");
            Assert.Equal("WS1", (string)Get("api=GetWorkOrderBySerialNum&SerialNum=SN1").Json["data"][0]["workorderid"]);
            // An existing gc order for SN1 is what the serial lookup finds. The new order gets
            // ServiceType 117 from the request, status 608 and UserName "Li". A serial with no
            // such row, SN2, is refused.
            Harness.Exec("insert into gc_WorkOrder (WorkOrderID,DeviceNo,ServiceType,Status,ServicePoint,UserName,CreateDate) values ('GC1','SN1','116','617','ORG01','Li',now())");
            var created = Post("api=CreateOrder&SerialNum=SN1&ServiceType=117").Json["data"];
            Assert.Equal("117|608|Li", Harness.Scalar<string>("select concat(ServiceType,'|',Status,'|',UserName) from gc_WorkOrder where WorkOrderID=@0", (string)created["WorkOrderID"]));
            Assert.Equal("不存在此序列码，该设备未被纳入系统内！", (string)Post("api=CreateOrder&SerialNum=SN2&ServiceType=117").Json["msg"]);
        }

        [Fact]
        public void WorkerCreatesAnOrderByDeviceCode()
        {
            // Device lookup chain: SN1 leads to device DV1 of C1 at address 5 with product M1. M1
            // is brand B1. User F1 has UserId U1, which equals the MerchantsCode of the only
            // upstream customer row.
            Harness.Clear("sms_DeviceRecord", "sms_material", "sys_user", "sms_UpstreamCustomer");
            Harness.Exec("insert into sms_ConsumerAddress (ID,ConsumerID) values (5,'C1')");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,SerialNum,ConsumerID,ConsumerAddressId,ProductCode) values ('DV1','SN1','C1',5,'M1')");
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,UsedBrand) values ('M1','Purifier','B1')");
            Harness.Exec("insert into sys_user (UserCode,UserId) values ('F1','U1')");
            Harness.Exec("insert into sms_UpstreamCustomer (MerchantsCode,MerchantsName) values ('U1','用户自费')");
            // The new order's ID is returned as data. It is created at 613 with DeviceNo DV1 and
            // FactoryID F1, the sys_user whose UserId matches the upstream customer code.
            var id = (string)Get("api=CreateWorkOrderByCode&Code=SN1&servicetype=116").Json["data"];
            Assert.Equal("F1|613|DV1", Harness.Scalar<string>("select concat(FactoryID,'|',Status,'|',DeviceNo) from sms_WorkOrder where WorkOrderID=@0", id));
        }

        [Fact]
        public void KingdeeSetsTheBodyCodeAndSendsPictures()
        {
            // Order WS1 carries sale order XS1, and its product line R1 has FEntryID 7. That line
            // has three info rows: 727 "Body", 1096 "Len" with Num 4, and 661 "Door".
            Harness.Clear("sms_WorkOrderInfo");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,SaleOrderNum) values ('WS1','C1','731','XS1')");
            Harness.Exec("insert into sms_WorkOrderProducts (BillNo,RowId,FEntryID) values ('WS1','R1',7)");
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,RowId,TypeCode,Title,Num) values ('WS1','R1','727','Body',null),('WS1','R1','1096','Len',4),('WS1','R1','661','Door',null)");
            // These Kingdee calls carry no token. FEntryID 7 resolves to line R1, and the IMEI
            // "AB12" is written as SerialNum of the 727 row.
            var answer = Harness.Get(new WorkOrderHandler(), "api=SetProductCode&data={\"FEntryID\":7,\"F_calbevo_IMEI\":\"AB12\"}").Json;
            Assert.Equal("succeed", (string)answer["message"]);
            Assert.Equal("AB12", Harness.Scalar<string>("select SerialNum from sms_WorkOrderInfo where TypeCode='727'"));
            // "AB1" has 3 characters and is refused with a required length of 4, which matches the
            // Num of the "Len" row. FEntryID 8 matches no product line.
            Assert.Equal("机身码格式不符合规范，长度必须为4位", (string)Harness.Get(new WorkOrderHandler(), "api=SetProductCode&data={\"FEntryID\":7,\"F_calbevo_IMEI\":\"AB1\"}").Json["message"]);
            Assert.Equal("无法找到FEntryID对应的设备信息", (string)Harness.Get(new WorkOrderHandler(), "api=SetProductCode&data={\"FEntryID\":8}").Json["message"]);
            // The stub file service maps key "WS1/F1", which is the order ID and the FileId, to a
            // picture path.
            KingdeeData.FileService.Files["WS1/F1"] = "/pic/door.jpg";
            // FBillNo XS1 finds WS1 through SaleOrderNum, and FPictureName "Door" selects the 661
            // row whose Title is "Door". The path looked up for FileId F1 is stored in its Pic. An
            // unknown bill, XS9, gets the order-not-found message.
            answer = Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderImage&data=[{\"FBillNo\":\"XS1\",\"FPictureName\":\"Door\",\"FileId\":\"F1\"}]").Json;
            Assert.Equal("succeed", (string)answer["message"]);
            Assert.Equal("/pic/door.jpg", Harness.Scalar<string>("select Pic from sms_WorkOrderInfo where TypeCode='661'"));
            Assert.Equal("该工单不存在", (string)Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderImage&data=[{\"FBillNo\":\"XS9\"}]").Json["message"]);
        }

        [Fact]
        public void ConsumerAnswersTheQuestionnaire()
        {
            // Review RV1 belongs to order WO9 at status 790. It has one question Q1 with one
            // option A, "Yes", scoring 5.
            Harness.Clear("sms_WorkReview", "sms_QuestionReview", "sms_QuestionAnswer", "sms_QuestionOptionMap");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status) values ('WO9','C1','790')");
            Harness.Exec("insert into sms_WorkReview (WorkReviewID,WorkOrderID) values ('RV1','WO9')");
            Harness.Exec("insert into sms_QuestionReview (QuestionNo,QuestionType,Title) values ('Q1','T','Happy?')");
            Harness.Exec("insert into sms_QuestionAnswer (WorkReviewID,QuestionNo) values ('RV1','Q1')");
            Harness.Exec("insert into sms_QuestionOptionMap (QuestionNo,OptionID,OptionText,score,Sort) values ('Q1','A','Yes',5,1)");
            // The info gives the review number, the consumer's mobile and each question's option
            // list, as in RV1, 13800000001 and "Yes". It is read without a token.
            var info = Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderReviceInfo&WorkOrderID=WO9").Json["data"];
            Assert.Equal("RV1|13800000001|Yes", (string)info["ReviewNo"] + "|" + info["Mobile"] + "|" + info["Options"][0]["answerOptionList"][0]["OptionText"]);
            // Answer is a URL-escaped JSON array of {QuestionNo, Answer}. The first submit stores
            // "A" on the existing answer row, and the same submit again is refused as already
            // answered.
            var submit = "api=SubmitQuestionAnswer&WorkOrderID=WO9&WorkReviewID=RV1&Remark=ok&Answer=" + Uri.EscapeDataString("[{\"QuestionNo\":\"Q1\",\"Answer\":\"A\"}]");
            Assert.Equal("操作成功", (string)Harness.Post(new WorkOrderHandler(), "", submit).Json["msg"]);
            Assert.Equal("A", Harness.Scalar<string>("select Answer from sms_QuestionAnswer where WorkReviewID='RV1' and QuestionNo='Q1'"));
            Assert.Equal("您已参与答题,谢谢合作！", (string)Harness.Post(new WorkOrderHandler(), "", submit).Json["msg"]);
            // An order ID with no order row is refused as illegal order information.
            Assert.Equal("非法工单信息", (string)Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderReviceInfo&WorkOrderID=X1").Json["msg"]);
        }

        /// <summary>
        /// App-facing calls put their text under "msg". The Kingdee-facing ones use "message"; see
        /// Message.
        /// </summary>
        private static string Msg(Answer a) => (string)a.Json["msg"];

        [Fact]
        public void LeaderPutsWaitingOrdersIntoThePoolAndTakesThemOut()
        {
            // WP1 is unassigned at 608, while WP2 is at 731 and already belongs to W100.
            Harness.Clear("sms_WorkDispatch");
            Order("WP1", "608", null);
            Order("WP2", "731", "W100");
            // With both IDs, comma-separated, the call still succeeds. Only WP1 gets IsInPool 1
            // and a dispatch row with organize ORG01 and creator W100. WP2 stays out of the pool,
            // so a call naming WP2 alone fails.
            Assert.Equal("操作成功!", Msg(Post("api=AddToWorkOrderPool&WorkOrderID=WP1,WP2")));
            // The max(case …) pivot turns the two orders into one "WP1|WP2" string. ifnull makes a
            // null IsInPool on WP2 read as 0, the same as an explicit 0.
            Assert.Equal("1|0", Harness.Scalar<string>("select concat(max(case when WorkOrderID='WP1' then IsInPool end),'|',ifnull(max(case when WorkOrderID='WP2' then IsInPool end),0)) from sms_WorkOrder"));
            Assert.Equal("WP1|ORG01|W100", Harness.Scalar<string>("select concat(WorkOrderID,'|',OrganizeCode,'|',CreatePerson) from sms_WorkDispatch"));
            Assert.Equal("分派工单失败", Msg(Post("api=AddToWorkOrderPool&WorkOrderID=WP2")));
            // Cancelling removes WP1's dispatch row. A second cancel has nothing to remove and
            // fails, and a call with no IDs asks for a selection.
            Assert.Equal("操作成功!", Msg(Post("api=CancelToWorkOrderPool&WorkOrderID=WP1")));
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_WorkDispatch"));
            Assert.Equal("分派工单失败", Msg(Post("api=CancelToWorkOrderPool&WorkOrderID=WP1")));
            Assert.Equal("请选择工单后进行分配", Msg(Post("api=AddToWorkOrderPool")));
        }

        [Fact]
        public void TechnicianChecksSerialsAndChangesTheRepairType()
        {
            Harness.Clear("wsi_goodserial", "sms_WorkOrderField", "sys_faultReason");
            // Serial S1 is in W100's stock and S2 in W200's. The check passes only for S1, so the
            // signed-in worker cannot use another worker's serial.
            Harness.Exec("insert into wsi_goodserial (WorkerCode,MaterialCode,SerialNum) values ('W100','M1','S1'),('W200','M1','S2')");
            Assert.Equal("操作成功！", Msg(Post("api=CheckSerialNum&MaterialCode=M1&SerialNum=S1")));
            Assert.Equal("序列号不存在", Msg(Post("api=CheckSerialNum&MaterialCode=M1&SerialNum=S2")));
            Order("WS1", "731", "W100");
            Harness.Exec("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Num) values ('WS1','M1',1)");
            // The serial is written onto the order's M1 material line. Omitting orderNo gives a
            // parameter error, and material M9, which has no line on WS1, gives a plain failure.
            Assert.Equal("操作成功！", Msg(Post("api=UpdateSerialNum&MaterialCode=M1&SerialNum=S1&orderNo=WS1")));
            Assert.Equal("S1", Harness.Scalar<string>("select SerialNum from sms_WorkOrderMaterials where BillNo='WS1'"));
            Assert.Equal("参数错误", Msg(Post("api=UpdateSerialNum&MaterialCode=M1&SerialNum=S1")));
            Assert.Equal("操作失败", Msg(Post("api=UpdateSerialNum&MaterialCode=M9&SerialNum=S1&orderNo=WS1")));

            // Changing 1805 to 1932 also sets FailurePhenomenon to F9. F9 is the fault reason
            // whose brand B1 matches the order's product brand and whose repair type is 1932. The
            // old and new values are logged in sms_WorkOrderField under FieldName RepairType.
            Harness.Exec("update sms_WorkOrder set RepairType='1805',ServiceType='117' where WorkOrderID='WS1'");
            Harness.Exec("insert into sms_WorkOrderProducts (BillNo,Brand) values ('WS1','B1')");
            Harness.Exec("insert into sys_faultReason (Code,brand,RepairType) values ('F9','B1','1932')");
            Assert.Equal("操作成功！", Msg(Get("api=RepairTypeChange&WorkOrderID=WS1&RepairType=1932&ServiceType=117")));
            Assert.Equal("1932|F9", Harness.Scalar<string>("select concat(RepairType,'|',FailurePhenomenon) from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("RepairType|1805|1932", Harness.Scalar<string>("select concat(FieldName,'|',OldValue,'|',NewValue) from sms_WorkOrderField where WorkOrderID='WS1'"));
            // Repeating the same change, from 1932 to 1932, is refused with the clear-cache
            // message.
            Assert.Equal("操作失败,请清除缓存后重新操作！", Msg(Get("api=RepairTypeChange&WorkOrderID=WS1&RepairType=1932&ServiceType=117")));
        }

        [Fact]
        public void TechnicianUploadsPhotosAndVideosToTheStartedProgram()
        {
            Order("WS1", "731", "W100");
            // Sends one three-byte file in form field "file" under the given file name. The call
            // goes through the real HTTP route with the token, because the upload must arrive as
            // multipart content.
            Answer Upload(string api, string name)
            {
                var form = new System.Net.Http.MultipartFormDataContent();
                var file = new System.Net.Http.ByteArrayContent(new byte[] { 1, 2, 3 });
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                form.Add(file, "file", name);
                return Harness.Http("/API/WorkOrderHandler.ashx?api=" + api + "&token=" + token, form);
            }
            // The returned paths hold the worker code, then the order ID followed by "_0_". Images
            // go under WorkOrder and videos under Video.
            Assert.Contains("/Upload/WorkOrder/W100/WS1_0_", (string)Upload("SubImage&WorkOrderID=WS1", "a.jpg").Json["data"]);
            Assert.Contains("/Upload/Video/W100/WS1_0_", (string)Upload("SubVideo&WorkOrderID=WS1", "a.mp4").Json["data"]);
            // Without WorkOrderID the image upload is refused. A SubVideo request whose body is an
            // empty non-multipart string is refused as an empty video.
            Assert.Equal("工单编码为空!", Msg(Upload("SubImage", "a.jpg")));
            Assert.Equal("上传视频为空!", Msg(Harness.Http("/API/WorkOrderHandler.ashx?api=SubVideo&WorkOrderID=WS1&token=" + token, new System.Net.Http.StringContent(""))));
        }

        [Fact]
        public void TechnicianSettlesWithCouponsInvoiceAndPayment()
        {
            Harness.Clear("sms_WorkOrderInvoice", "sms_ClientCashCouponList", "sms_WXBillNoMap", "psi_salesOrder", "sys_organize", "Sms_CashCouponRepairTypeMap");
            Order("WS1", "731", "W100");
            // Address 5 gives C1 a mobile, and WS1 owes 12.5 at that address.
            Harness.Exec("insert into sms_ConsumerAddress (ID,ConsumerID,Mobile) values (5,'C1','13800000001')");
            Harness.Exec("update sms_WorkOrder set GetUserFee=12.5,ConsumerAddressId=5 where WorkOrderID='WS1'");
            // XYD_QRCodePay returns data status "0" with PayMoney 12.5, the order's GetUserFee. It
            // stores a PayOrderNum starting with "WS". It also adds a bill map row for WS1 with
            // IsPay 0, found by the prefix the query matches.
            var pay = Harness.Http("/API/WorkOrderHandler.ashx?api=XYD_QRCodePay&WorkOrderID=WS1&token=" + token, new System.Net.Http.StringContent(""));
            Assert.Equal("0|12.5", (string)pay.Json["data"]["status"] + "|" + (string)pay.Json["data"]["PayMoney"]);
            Assert.StartsWith("WS", Harness.Scalar<string>("select PayOrderNum from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("WS1|0", Harness.Scalar<string>("select concat(BusinessNo,'|',IsPay) from sms_WXBillNoMap where BillNo like 'SYRIZO_%'"));
            Assert.Equal("无法找到工单信息", Msg(Harness.Http("/API/WorkOrderHandler.ashx?api=XYD_QRCodePay&token=" + token, new System.Net.Http.StringContent(""))));

            // TotalMoney is the sum of Num × UnitPrice over the two lines: 2 × 3 + 1 × 4 = 10. An
            // unknown order, WX, gives the abnormal-order message.
            Harness.Exec("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Num,UnitPrice,MaterialGroup) values ('WS1','M1',2,3,'577'),('WS1','S1',1,4,'578')");
            Assert.Equal(10m, (decimal)Get("api=GetSettlementsDetail&WorkOrderID=WS1").Json["data"]["TotalMoney"]);
            Assert.Equal("工单信息异常", Msg(Get("api=GetSettlementsDetail&WorkOrderID=WX")));

            // Invoice type I1 and discount D1 are enabled codes; the code types are used as they
            // stand.
            Harness.Exec("insert into sys_code (Code,Text,CodeType,IsEnable,value) values ('I1','Paper','LnvoiceType',1,'1'),('D1','90%','Discount',1,'0.9')");
            // The first invoice for WS1 is stored with type I1. A second one is refused as already
            // existing, and type I9, which is not among the codes, is refused.
            Assert.Equal("操作成功！", Msg(Post("api=SubmitInvoice&WorkOrderID=WS1&InvoiceType=I1")));
            Assert.Equal("I1", Harness.Scalar<string>("select InvoiceType from sms_WorkOrderInvoice where WorkOrderID='WS1'"));
            Assert.Equal("开票信息已存在！", Msg(Post("api=SubmitInvoice&WorkOrderID=WS1&InvoiceType=I1")));
            Assert.Equal("发票类型异常！", Msg(Post("api=SubmitInvoice&WorkOrderID=WS2&InvoiceType=I9")));
            Assert.Equal("0.9", (string)Get("api=GetDiscount").Json["data"][0]["value"]);

            // K1 is state '0' and K2 state '2'; both are worth 20 with UseToMoney 100 and end
            // tomorrow. K1 is accepted and returns its 20, while K2 is refused as already used.
            Harness.Exec("insert into sms_ClientCashCouponList (DealCode,ConsumerID,State,CashCouponMoney,UseToMoney,EndDate) values ('K1','C1','0',20,100,@0),('K2','C1','2',20,100,@0)", DateTime.Now.AddDays(1));
            Assert.Equal(20m, (decimal)Post("api=CashCouponMoney&CashCouponCode=K1&ConsumerID=C1&WorkOrderID=WS1").Json["data"]["CashCouponMoney"]);
            Assert.Equal("代金券已使用", Msg(Post("api=CashCouponMoney&CashCouponCode=K2&ConsumerID=C1&WorkOrderID=WS1")));
            // K3's rule RULE1 is mapped only to repair type RT9, which WS1 does not have, so K3 is
            // refused as not applicable. A call missing consumer and order is refused before any
            // lookup.
            Harness.Exec("insert into sms_ClientCashCouponList (DealCode,CouponCode,State) values ('K3','RULE1','0')");
            Harness.Exec("insert into Sms_CashCouponRepairTypeMap (RuleNo,RepairType) values ('RULE1','RT9')");
            Assert.Equal("代金券不适用于该工单", Msg(Post("api=CashCouponMoney&CashCouponCode=K3&ConsumerID=C1&WorkOrderID=WS1")));
            Assert.Equal("核销参数不可为空！", Msg(Post("api=CashCouponMoney&CashCouponCode=K1")));
            var k1 = Harness.Scalar<int>("select ID from sms_ClientCashCouponList where DealCode='K1'");
            // Finishing with UsePackage 1 and K1's database ID settles the coupon. Afterwards K1
            // reports used and the order keeps UsePackage 1.
            Assert.Equal("完成工单成功！", Msg(Get("api=FinishOrder&WorkOrderID=WS1&orderList=[]&UsePackage=1&CashCouponMoney=20&CashCouponID=" + k1)));
            Assert.Equal("代金券已使用|1", Msg(Post("api=CashCouponMoney&CashCouponCode=K1&ConsumerID=C1&WorkOrderID=WS1")) + "|" + Harness.Scalar<string>("select UsePackage from sms_WorkOrder where WorkOrderID='WS1'"));

            Order("123", "731", "W100");
            Harness.Exec("insert into sys_organize (OrganizeCode,ParentCode,IsServicePoint) values ('ORG01','0',0)");
            Harness.Exec("insert into psi_salesOrder (BillNo,WorkOrderID,TotalMoney) values ('SO1','123',9.9)");
            var native = Harness.Http("/API/WorkOrderHandler.ashx?api=payNowPC&WorkOrderID=123&token=" + token).Json;
            Assert.Equal("1", (string)native["status"]);
            Assert.StartsWith("weixin://", (string)native["code_url"]);
            Assert.Equal("订单信息获取失败", (string)Harness.Http("/API/WorkOrderHandler.ashx?api=payNowPC&WorkOrderID=124&token=" + token).Json["msg"]);
        }

        [Fact]
        public void TechnicianPicksSalesMaterialsOfHisOrganizeAndIndustry()
        {
            // Of three enabled, undeleted materials, only M1 is both in the signed-in ORG01 and of
            // industry IT. M2 is in ORG02 and M3 is of type IX.
            Harness.Clear("sms_material", "sys_organize");
            Harness.Exec("insert into sys_organize (OrganizeCode,ParentCode) values ('ORG01','0')");
            Harness.Exec("insert into sms_material (MaterialCode,OrganizeCode,MaterialType,IsEnable,Deleted) values ('M1','ORG01','IT',1,0),('M2','ORG02','IT',1,0),('M3','ORG01','IX',1,0)");
            Assert.Equal("M1", (string)Get("api=GetSalesOrderMaterialPage&industryType=IT").Json["data"]["rows"].Single()["MaterialCode"]);
        }

        /// <summary>
        /// Kingdee calls post api and a URL-escaped JSON data field with no token. Their answers
        /// carry "message".
        /// </summary>
        private static Answer Kingdee(string api, string data) =>
            Harness.Post(new WorkOrderHandler(), "", "api=" + api + "&data=" + Uri.EscapeDataString(data));

        [Fact]
        public void KingdeePushesASaleOrderThatBecomesAWorkOrder()
        {
            // Dealer D1 is a known source. M1 is a non-install filter and M2 an install purifier.
            // Address codes 11, 1101 and 110101 name Bei, Jing and Dong.
            Harness.Clear("sms_SaleOrder", "sys_SingleSource", "sms_material", "sys_addressCode");
            Harness.Exec("insert into sys_SingleSource (Code,Name) values ('D1','Dealer')");
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,UsedBrand,UsedType,Deleted,IsInstall) values ('M1','Filter','BR','UT',0,0),('M2','Purifier','BR','UT',0,1)");
            Harness.Exec("insert into sys_code (Code,Text) values ('BR','Brand'),('UT','Kitchen')");
            Harness.Exec("insert into sys_addressCode (id,name,pid) values ('11','Bei','0'),('1101','Jing','11'),('110101','Dong','1101')");
            var order = "{\"Fid\":1,\"FBillno\":\"XS1\",\"FCustId\":\"D1\",\"FISINVOICEARLIER1\":true,\"F_wzrj_Address\":\"Road 1\",\"F_wzrj_CustName\":\"Wang\",\"F_wzrj_TelNo\":\"13900000009\","
                + "\"FSalerId\":{\"Number\":\"W100\"},\"F_wzrj_Assistant\":{\"Number\":\"001\"},\"F_wzrj_Assistant2\":{\"Number\":\"11\"},\"F_wzrj_Assistant3\":{\"Number\":\"1101\"},\"F_wzrj_Assistant4\":{\"Number\":\"110101\"},"
                + "\"ProductsEntity\":[{\"FEntryID\":7,\"FMATERIALID\":\"M1\",\"FQty\":2,\"F_wzrj_IMEI\":\"\"},{\"FEntryID\":8,\"FMATERIALID\":\"M2\",\"FQty\":1,\"F_wzrj_IMEI\":\"\"}]}";
            // One push creates two orders, the first visit and the install order. The install
            // order is tied to M2, whose IsInstall is 1.
            Assert.Equal("succeed", (string)Kingdee("CreateWorkOrder", order).Json["message"]);
            var id = Harness.Scalar<string>("select min(WorkOrderID) from sms_WorkOrder"); // the first visit; the sale order points to the install order
            // The first visit gets ServiceType 1277, status 608 and Seller D1. FSalerId W100
            // yields SaleWorkerCode "Tester". Consumer Wang's DetailAddress joins the three
            // address names to F_wzrj_Address: Bei+Jing+Dong+"Road 1".
            Assert.Equal("1277|608|D1|Tester|Wang|BeiJingDongRoad 1", Harness.Scalar<string>("select concat(A.ServiceType,'|',A.Status,'|',A.Seller,'|',A.SaleWorkerCode,'|',B.Name,'|',B.DetailAddress) from sms_WorkOrder A join sms_Consumer B on A.ConsumerID=B.ConsumerID where A.WorkOrderID=@0", id));
            // M1 with FQty 2 appears as two product rows, both carrying FEntryID 7.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_WorkOrderProducts where BillNo=@0 and GoodNo='M1' and FEntryID=7", id));
            // The first visit and the install order it splits into each get their creation line.
            Assert.Equal("1277,116", Harness.Scalar<string>("select group_concat(A.ServiceType order by A.ServiceType desc) from sms_WorkOrder A join sms_serviceLog L on L.WorkOrderID=A.WorkOrderID"));
            // Pushing the same Fid again is refused as a duplicate. An unknown customer, D9, is
            // refused, and an unknown material, M3, is named in the error.
            Assert.Equal("销售订单重复！4s已存在工单！", (string)Kingdee("CreateWorkOrder", order).Json["message"]);
            Assert.Equal("销售单单位不能为空", (string)Kingdee("CreateWorkOrder", order.Replace("\"D1\"", "\"D9\"")).Json["message"]);
            // This failed Fid 2 push leaves nothing behind: the later Fid 2 push with bill XS2
            // still succeeds.
            Assert.Equal("设备信息错误，物料编码【M3】", (string)Kingdee("CreateWorkOrder", order.Replace("\"Fid\":1", "\"Fid\":2").Replace("M2", "M3")).Json["message"]);
            // A second sale order of the same customer and address finds both (sms_ConsumerAddress.Tel).
            Assert.Equal("succeed", (string)Kingdee("CreateWorkOrder", order.Replace("\"Fid\":1", "\"Fid\":2").Replace("XS1", "XS2")).Json["message"]);
        }

        /// <summary>
        /// Reads the Kingdee-style answer text, which these endpoints return under "message" rather
        /// than "msg".
        /// </summary>
        private static string Message(Answer a) => (string)a.Json["message"];

        [Fact]
        public void KingdeeIssuesReturnsRefundsAndDeletes()
        {
            Harness.Clear("wsi_salesOut", "wsi_salesOutGoods", "sms_material", "wsi_badReturn", "wsi_badReturnGoods", "sms_WorkerStock", "psi_salesOrder", "sms_ConsumerPrestoreMap", "sms_KingdeeLog");
            Harness.Exec("insert into sms_material (MaterialCode,SalePrice,Deleted,EquipmentType) values ('P1',5,0,'577')");
            // Material P1 sells at 5 and the issue is for 2 units with Money 10, so the header and
            // the goods line both show 10.00. The issue is recorded for W100 at ORG01 with status
            // 728.
            var issue = "{\"Fid\":3,\"FOrderNo\":\"LL1\",\"Money\":10,\"F_calbevo_BaseProperty\":{\"Number\":\"W100\"},\"ProductsEntity\":[{\"FEntryID\":1,\"FMATERIALID\":\"P1\",\"FQty\":2}]}";
            Assert.Equal("succeed", Message(Kingdee("CreateSalesOutOrder", issue)));
            Assert.Equal("W100|ORG01|728|10.00|10.00", Harness.Scalar<string>("select concat(A.WorkerID,'|',A.NetPointCode,'|',A.Status,'|',A.TotalMoney,'|',B.Money) from wsi_salesOut A join wsi_salesOutGoods B on A.BillNo=B.BillNo where A.FOrderNo='LL1'"));
            // Re-pushing the same issue succeeds without adding a row, and the count stays 1. An
            // unknown worker, W9, or material, P9, is refused.
            Assert.Equal("succeed", Message(Kingdee("CreateSalesOutOrder", issue)));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from wsi_salesOut where FOrderNo='LL1'"));
            Assert.Equal("未找到该师傅信息", Message(Kingdee("CreateSalesOutOrder", issue.Replace("LL1", "LL2").Replace("W100", "W9"))));
            Assert.Equal("设备信息错误，物料编码【P9】", Message(Kingdee("CreateSalesOutOrder", issue.Replace("LL1", "LL2").Replace("P1", "P9"))));
            // Ids hold Kingdee Fids. Deleting Fid 3 sets AuditState "Deleted", and Fid 9 matches
            // nothing, so the update fails. An OrderType of "SO" with lower-case "delete" is
            // refused as a wrong operation type.
            Assert.Equal("succeed", Message(Kingdee("DeleteOrder", "{\"OrderType\":\"SalesOut\",\"OperateType\":\"Delete\",\"Ids\":[\"3\"]}")));
            Assert.Equal("更新单据失败", Message(Kingdee("DeleteOrder", "{\"OrderType\":\"SalesOut\",\"OperateType\":\"Delete\",\"Ids\":[\"9\"]}")));
            Assert.Equal("Deleted", Harness.Scalar<string>("select AuditState from wsi_salesOut where Fid=3"));
            Assert.Equal("操作类型错误", Message(Kingdee("DeleteOrder", "{\"OrderType\":\"SO\",\"OperateType\":\"delete\",\"Ids\":[\"3\"]}")));

            // A passed return TH1 from W100 has line R1 for 2 units of P1.
            Harness.Exec("insert into wsi_badReturn (BillNo,WorkerID,AuditState) values ('TH1','W100','passed')");
            Harness.Exec("insert into wsi_badReturnGoods (BillNo,RowId,GoodNo,Num,MaterialGroup) values ('TH1','R1','P1',2,'577')");
            // R9 matches no line, but the batch still succeeds. The log row for R1 records the
            // bill, the action, code 1, the message, success 1 and remark.
            Assert.Equal("succeed", Message(Kingdee("CheckReturnOrderNum", "[{\"F_RowId\":\"R1\",\"FBaseSumRetQty\":1},{\"F_RowId\":\"R9\",\"FBaseSumRetQty\":1}]")));
            Assert.Equal("TH1|CheckReturnOrderNum|1|更新退货通知单|1|成功", Harness.Scalar<string>("select concat(BillNo,'|',Action,'|',Code,'|',Message,'|',Success,'|',Remark) from sms_KingdeeLog where Request like '%R1%'"));
            // An entry without F_RowId is refused with the required-field message.
            Assert.Equal("字段【F_RowId】必填", Message(Kingdee("CheckReturnOrderNum", "[{}]")));
            // In MySQL concat yields null if any part is null, so the leading '|' means AuditState
            // is now an empty string. The remark gets the rejection prefix. A stock row for W100
            // with P1 and quantity 1.00 is tied to TH1.
            Assert.Equal("succeed", Message(Kingdee("BackReturnOrder", "{\"BillNo\":\"TH1\",\"Operator\":\"K\",\"Remark\":\"bad\"}")));
            Assert.Equal("|仓库驳回：bad|W100:P1:1.00", Harness.Scalar<string>("select concat(A.AuditState,'|',A.Remark,'|',S.WorkerCode,':',S.MaterialCode,':',S.Num) from wsi_badReturn A join sms_WorkerStock S on S.BillNo=A.BillNo"));
            // An unknown bill, TH9, is refused.
            Assert.Equal("4s不存在此退货单", Message(Kingdee("BackReturnOrder", "{\"BillNo\":\"TH9\"}")));

            Harness.Exec("insert into psi_salesOrder (BillNo,TotalMoney) values ('SO1',10)");
            Harness.Exec("insert into sms_ConsumerPrestoreMap (ConsumerID,AmountLess) values ('C1',50)");
            // SO1 at 10 gets RefundMoney 4.00. C1's prestore drops from 50 by the refunded 20 to
            // 30.00. An unknown bill fails, and an empty array is refused as no data.
            Assert.Equal("succeed", Message(Kingdee("Refund", "[{\"BillNo\":\"SO1\",\"RefundMoney\":4}]")));
            Assert.Equal("succeed", Message(Kingdee("StorageRefund", "[{\"ConsumerID\":\"C1\",\"RefundMoney\":20}]")));
            Assert.Equal("4.00|30.00", Harness.Scalar<string>("select concat(RefundMoney,'|',(select AmountLess from sms_ConsumerPrestoreMap)) from psi_salesOrder"));
            Assert.Equal("生成退款,操作失败!", Message(Kingdee("Refund", "[{\"BillNo\":\"SO9\",\"RefundMoney\":4}]")));
            Assert.Equal("没有检测到数据", Message(Kingdee("StorageRefund", "[]")));

            // picurls is a '|'-separated list. The recorded request to the second URL shows that
            // every entry is fetched, not only the first.
            Harness.Post(new WorkOrderHandler(), "", "api=SubImageToLocal&picurls=" + Uri.EscapeDataString("http://127.0.0.1/a.jpg|http://127.0.0.1/b.jpg"));
            Assert.Contains(Bralera.Utils.WebRequestHelper.Calls, c => c.Url == "http://127.0.0.1/b.jpg");
        }

        [Fact]
        public void SendBackReDispatchAndRemoteFeeRules()
        {
            // WS1 is open and W100's, WS2 is finished, and WS3 belongs to W200.
            Harness.Clear("sms_PendingApply", "sms_RemoteFeeApply", "sms_WorkOrderWorkTime");
            Order("WS1", "731", "W100");
            Order("WS2", "617", "W100");
            Order("WS3", "731", "W200");
            // Sending back WS1 sets status 788 and writes a pending apply of type "Back". A repeat
            // is refused as already returned.
            Assert.Equal("操作成功！", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS1&Reason=R2&Remark=far").Json["msg"]);
            Assert.Equal("788", Harness.Scalar<string>("select Status from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("Back", Harness.Scalar<string>("select ApplyType from sms_PendingApply where WorkOrderID='WS1'"));
            Assert.Equal("该工单已经退回!", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS1&Reason=R2").Json["msg"]);
            // A finished order cannot be sent back, nor can one assigned to another worker. An
            // unknown ID gives the abnormal-order message.
            Assert.Equal("该工单状态为已完工或已关单或质控审核或财务审核，暂无法退回", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS2").Json["msg"]);
            Assert.Equal("该工单已经分配给其他师傅，无法进行退回", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS3").Json["msg"]);
            Assert.Equal("工单信息异常", (string)Post("api=ReturnWorkOrder&WorkOrderID=WX").Json["msg"]);
            // The remote fee of 30 is stored for WS3, and a second application for it is refused.
            Assert.Equal("操作成功！", (string)Post("api=ApplyRemoteFee&WorkOrderID=WS3&Fee=30&Distance=12").Json["msg"]);
            Assert.Equal(30m, Harness.Scalar<decimal>("select Fee from sms_RemoteFeeApply where WorkOrderID='WS3'"));
            Assert.Equal("已申请远程费,不可重复申请!", (string)Post("api=ApplyRemoteFee&WorkOrderID=WS3&Fee=30").Json["msg"]);
        }

        [Fact]
        public void TechnicianSeesOverduePendingAndSentBackOrders()
        {
            Order("WS1", "731", "W100");
            Order("WS2", "614", "W100");
            Order("WS3", "713", "W100");
            // Every order gets the same dates: distributed three days ago, assigned and sent back
            // now, with back type B1. Only WS1 gets a WorkOrderLimitedTime, of 100.
            Harness.Exec("update sms_WorkOrder set DistributeDate=@0,AssignTime=now(),Assigner='W100',BackDateTime=now(),BackType='B1'", DateTime.Now.AddDays(-3));
            Harness.Exec("update sms_WorkOrder set WorkOrderLimitedTime=100 where WorkOrderID='WS1'");
            Harness.Exec("insert into sys_code (Code,Text) values ('B1','No part')");
            // Only WS2, at 614, is reported as overdue and as pending.
            Assert.Equal("WS2", (string)Get("api=GetOverTimeWork").Json["data"]["rows"].Single()["WorkOrderID"]);
            Assert.Equal("WS2", (string)Get("api=GetPendingWork").Json["data"].Single()["jobslist"]["WorkOrderID"]);
            // The sent-back list returns WS3 with its BackType turned into the text "No part"
            // through sys_code B1, and so does the returning data for W100.
            Assert.Equal("WS3|No part", (string)Get("api=GetBackWork").Json["data"].Single()["order"]["WorkOrderID"] + "|" + Get("api=GetBackWork").Json["data"][0]["order"]["BackType"]);
            Assert.Equal("No part", (string)Get("api=GetReturningData&WorkerCode=W100").Json["data"].Single()["BackTypeName"]);
            // The first series is compared in compact JSON form, so its exact values and their
            // order matter.
            Assert.Equal("[0,1,1,0]", Get("api=GetStaticDistributeData").Json["data"][0]["data"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void StatisticsMenusAndNearbyDevices()
        {
            Harness.Clear("sys_user", "sys_userRoleMap", "sys_roleMenuMap", "sys_menu", "sms_DeviceRecord");
            Order("WS1", "731", "W100");
            Harness.Exec("update sms_WorkOrder set CreateDate=now()");
            // Before the worker row is enabled, statistics are refused as wrong user information.
            // After enabling it, the order created today gives dayNum 1.
            Assert.Equal("用户信息有误!", Msg(Get("api=WorkOrderStatistics")));
            Harness.Exec("update sms_worker set UseStatus=1");
            Assert.Equal("1", (string)Get("api=WorkOrderStatistics").Json["data"]["dayNum"]);
            // visits of the technician's maintenance logs this month (a review of a device he kept twice counts once), and the settled orders with their amount
            Harness.Clear("sms_maintainLog", "sms_ReviewLog", "sms_ServicePointWorkOrderSettlement");
            // Two maintenance logs for device D1 and one review of D1 today count as one visit for
            // both the day and the month. At status 790 with a settlement of 66, the result is one
            // settled order worth 66.00.
            Harness.Exec("insert into sms_maintainLog (DeviceNo,OperateOrgnaize,WorkerID) values ('D1','ORG01','W100'),('D1','ORG01','W100')");
            Harness.Exec("insert into sms_ReviewLog (ReviewLogId,DeviceNo,CreateDate) values ('R1','D1',now())");
            Harness.Exec("update sms_WorkOrder set Status='790'");
            Harness.Exec("insert into sms_ServicePointWorkOrderSettlement (WorkOrderID,TotalMoney) values ('WS1',66)");
            var stats = Get("api=WorkOrderStatistics").Json["data"];
            Assert.Equal("1|1|1|66.00", stats["dayVisit"] + "|" + stats["monthVisit"] + "|" + stats["settled"]["settleNum"] + "|" + stats["settled"]["settledAmount"]);
            // Role R1 grants menus M1, at level 3, and M2, at level 1. Only M1, "Orders", comes
            // back.
            Harness.Exec("insert into sys_userRoleMap (RoleCode,UserCode) values ('R1','W100')");
            Harness.Exec("insert into sys_roleMenuMap (RoleCode,MenuCode) values ('R1','M1'),('R1','M2')");
            Harness.Exec("insert into sys_menu (MenuCode,MenuName,MenuLevel,Sort) values ('M1','Orders',3,1),('M2','Top',1,2)");
            Assert.Equal("Orders", (string)Get("api=WorkOrderStatisticsThird").Json["data"].Single()["MenuName"]);
            // The device sits 0.001 degrees north and east of the query point, which comes out as
            // distance 147. The call without LimitDistance finds it too.
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,Lng,Lat) values ('D1','C1','121.001','31.001')");
            Assert.Equal("D1|147", (string)Get("api=GetNearByOrderLocation&Lat=31&Lng=121&LimitDistance=1000").Json["data"][0]["device"] + "|" + Get("api=GetNearByOrderLocation&Lat=31&Lng=121").Json["data"][0]["distance"]);
            // Moving the query one degree east leaves nothing within 1000, and the empty result
            // text is under "info" rather than "msg".
            Assert.Equal("周边不存在记录", (string)Get("api=GetNearByOrderLocation&Lat=31&Lng=122&LimitDistance=1000").Json["info"]);
        }

        [Fact]
        public void WorkerBooksTheVisitAndGrabsAnOrder()
        {
            // WS1 is bookable, WS3 is finished, and WR1 has no worker.
            Order("WS1", "731", "W100");
            Order("WS3", "617", "W100");
            Order("WR1", "731", null);
            // Booking stores the worker's date and slot and moves WS1 to 613. A finished order is
            // refused for a new booking, and an unknown ID gets the abnormal-order message.
            Assert.Equal("操作成功！", Msg(Get("api=ReceiveWorkOrder&WorkOrderID=WS1&AppointDate=2030-01-02&TimeSlot=08:00-10:00&Remark=ok")));
            Assert.Equal("613|2030-01-02|08:00-10:00", Harness.Scalar<string>("select concat(Status,'|',WorkerAppointDate,'|',WorkerTimeSlot) from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("工单已完工，请勿重新预约", Msg(Get("api=ReceiveWorkOrder&WorkOrderID=WS3&AppointDate=2030-01-02&TimeSlot=08:00-10:00")));
            Assert.Equal("工单信息异常", Msg(Get("api=ReceiveWorkOrder&WorkOrderID=WX&AppointDate=2030-01-02&TimeSlot=08:00-10:00")));
            // Grabbing assigns the unassigned WR1 to the signed-in W100. A second grab is refused
            // because the order is already taken.
            Assert.Equal("操作成功！", Msg(Get("api=RobWorkOrder&WorkOrderID=WR1")));
            Assert.Equal("W100", Harness.Scalar<string>("select WorkerID from sms_WorkOrder where WorkOrderID='WR1'"));
            Assert.Equal("工单已被接单", Msg(Get("api=RobWorkOrder&WorkOrderID=WR1")));
            Assert.Equal("工单信息异常", Msg(Get("api=RobWorkOrder&WorkOrderID=WX")));
            Assert.Equal("工单信息异常", Msg(Get("api=ConfirmWorkOrder&WorkOrderID=WX")));
        }

        [Fact]
        public void WorkerRecordsCallsFeedbackAndANewContactNumber()
        {
            // sms_CallInfoList logs each call.
            Harness.Clear("sms_CallInfoList");
            Order("WS1", "713", "W100");
            // The call log links to the order through UserField and records W100 as the caller.
            Assert.Equal("记录成功！", Msg(Get("api=CallConsumer&WorkOrderID=WS1&Tel=13800000001")));
            Assert.Equal("13800000001|W100", Harness.Scalar<string>("select concat(Destination,'|',CallerID) from sms_CallInfoList where UserField='WS1'"));
            Assert.Equal("操作成功！", Msg(Get("api=EditWorkOrderFeeback&WorkOrderID=WS1&FeedBack=tomorrow")));
            Assert.Equal("tomorrow", Harness.Scalar<string>("select Feedback from sms_WorkOrder where WorkOrderID='WS1'"));
            // The contact name and sex are stored concatenated as Name ("Wu" + "M" = "WuM"), with
            // Tel and TelTag set from Mobile and contactproperty. A second request with the same
            // number is refused as already in use.
            var edit = "api=EditConsumerMobile&consumerid=C1&workorderid=WS1&Mobile=13900000002&contactname=Wu&contactsex=M&contactproperty=home";
            Assert.Equal("添加成功！", Msg(Get(edit)));
            Assert.Equal("WuM|13900000002|home", Harness.Scalar<string>("select concat(Name,'|',Tel,'|',TelTag) from sms_Consumer where ConsumerID='C1'"));
            Assert.Equal("该号码已经被使用，请联系客服进行处理！", Msg(Get(edit)));
            // A five-digit number fails the mobile format check.
            Assert.Equal("手机格式有误！", Msg(Get("api=EditConsumerMobile&consumerid=C1&Mobile=12345")));
        }

        [Fact]
        public void PendingApplyDetailAndReDispatch()
        {
            // WS1 is pending with remark "wait", and WS2 is open.
            Order("WS1", "614", "W100");
            Order("WS2", "731", "W100");
            Harness.Exec("update sms_WorkOrder set PendingApplyRemark='wait' where WorkOrderID='WS1'");
            // The detail is found whether the order is passed as orkOrderID or as WorkOrderID. It
            // returns consumer name Li and the pending remark. Neither parameter gives the
            // wrong-order message.
            Assert.Equal("Li|wait", (string)Get("api=GetPendingApplyDetail&orkOrderID=WS1").Json["data"]["Name"] + "|" + Get("api=GetPendingApplyDetail&orkOrderID=WS1").Json["data"]["PendingApplyRemark"]);
            Assert.Equal("Li", (string)Get("api=GetPendingApplyDetail&WorkOrderID=WS1").Json["data"]["Name"]);
            Assert.Equal("工单信息错误！", Msg(Get("api=GetPendingApplyDetail")));
            // Asking to re-dispatch WS2 moves it to 787 and clears its WorkerID. The now-changed
            // order is refused on a second request.
            Assert.Equal("操作成功！", Msg(Post("api=ApplyReDispatch&WorkOrderID=WS2&Remark=far")));
            Assert.Equal("787|", Harness.Scalar<string>("select concat(Status,'|',ifnull(WorkerID,'')) from sms_WorkOrder where WorkOrderID='WS2'"));
            Assert.Equal("工单状态异常,不可申请改派!", Msg(Post("api=ApplyReDispatch&WorkOrderID=WS2")));
        }

        [Fact]
        public void WorkerAddsAnOrderAndReadsDevicesRequestsAndFeedback()
        {
            Harness.Clear("sys_user", "sms_WXRepair", "sms_material", "sms_DeviceRecord", "sms_WorkOrderFactoryFeedBack");
            // The signed-in user W100 belongs to ORG01.
            Harness.Exec("insert into sys_user (UserCode,OrganizeCode,IsEnable) values ('W100','ORG01',1)");
            // workorderjson is URL-escaped JSON with the consumer and service type. The created
            // order is at 608 with ServicePoint ORG01, the signed-in user's organize.
            var id = (string)Post("api=AddWorkOrder&workorderjson=" + Uri.EscapeDataString("{\"ConsumerID\":\"C1\",\"ServiceType\":\"117\"}")).Json["data"];
            Assert.Equal("C1|117|608|ORG01", Harness.Scalar<string>("select concat(ConsumerID,'|',ServiceType,'|',Status,'|',ServicePoint) from sms_WorkOrder where WorkOrderID=@0", id));
            // Both repair requests match the keyword "Li", but only R1 in ORG01 is listed.
            Harness.Exec("insert into sms_WXRepair (RepairOrder,Mobile,ConsumerName,Organize,ServiceStatus,CreateDate) values ('R1','138','Li','ORG01','0',now()),('R2','139','Li','ORG02','0',now())");
            Assert.Equal("R1", (string)Get("api=GetWXRepairList&keywords=Li").Json["data"]["Records"].Single()["RepairOrder"]);
            Harness.Exec("insert into sms_material (MaterialCode,Pic,Deleted) values ('M1','/Upload/m1.jpg',0)");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,ProductCode) values ('D1','C1','M1')");
            // The device returns its record, its consumer and the material's picture. The relative
            // picture path comes back as an absolute address with a lower-case "upload" segment.
            // An unknown device, D9, is refused.
            var info = Get("api=WXMaintainInfo&DeviceNo=D1").Json["data"];
            Assert.Equal("117|Li|https://apiworker.example/upload/m1.jpg", (string)info["DeviceRecord"]["ServiceType"] + "|" + info["Consumer"]["Name"] + "|" + info["WXRepairGoodsLis"][0]["Pic"]);
            Assert.Equal("设备信息不存在", Msg(Get("api=WXMaintainInfo&DeviceNo=D9")));
            // a device bound to no consumer yet, with a material that has no picture
            Harness.Exec("insert into sms_material (MaterialCode,Deleted) values ('M2',0)");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ProductCode) values ('D2','M2')");
            Assert.Equal("操作成功！", Msg(Get("api=WXMaintainInfo&DeviceNo=D2")));
            Harness.Clear("sys_ServiceTypeIndustryType");
            // Repair types 1801 and 1802 both sit under service type 117. Only 1801 is mapped to
            // industry I1, so the call returns just "1801".
            Harness.Exec("insert into sys_code (Code,CodeType,Text,ParentCode,IsEnable,Seq) values ('1801','ServiceType','Leak','117',1,1),('1802','ServiceType','Noise','117',1,2)");
            Harness.Exec("insert into sys_ServiceTypeIndustryType (RepairTypeCode,IndustryType) values ('1801','I1'),('1801','I2'),('1802','I2')");
            Assert.Equal("1801", string.Join(",", Get("api=WorkOrderRepairType&serviceType=117&industryType=I1").Json["data"].Select(r => (string)r["value"])));
            Order("WS1", "731", "W100");
            // A feedback line stores the content and status, with GDMan "Tester". A post with no
            // order and no content fails.
            Assert.Equal("跟进明细添加成功!", Msg(Post("api=SaveFactoryFeedBack&WorkOrderID=WS1&GDContent=called&DtStatus=S1")));
            Assert.Equal("called|S1|Tester", Harness.Scalar<string>("select concat(GDContent,'|',DtStatus,'|',GDMan) from sms_WorkOrderFactoryFeedBack where WorkOrderID='WS1'"));
            Assert.Equal("跟进明细添加失败!", Msg(Post("api=SaveFactoryFeedBack")));
        }

        [Fact]
        public void GenerateCodeAnswersTheCodeAsText()
        {
            Harness.Clear("sms_WorkOrderInfo");
            Order("WG1", "731", "W100");
            // A 727 row with Num 6 and MaxNum 6 on WG1 yields a 6-digit numeric code. The regex
            // accepts exactly six digits.
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,RowId,TypeCode,Num,MaxNum) values ('WG1','R1','727',6,6)");
            Assert.Matches("^[0-9]{6}$", (string)Get("api=GenerateCode&workorderid=WG1").Json["data"]);
            // a 15-digit code is the mobile padded with zeros: all zeros for a consumer with none
            Harness.Exec("update sms_WorkOrderInfo set Num=15");
            Harness.Exec("update sms_Consumer set Mobile=''");
            Assert.Equal("000000000000000", (string)Get("api=GenerateCode&workorderid=WG1").Json["data"]);
        }
    }
}
