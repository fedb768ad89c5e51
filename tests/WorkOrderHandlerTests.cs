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

        private Answer Post(string body) => Harness.Post(new WorkOrderHandler(), "token=" + token, body);

        [Fact]
        public void LeaderDispatchesAnOrderToAWorker()
        {
            Harness.Exec("update sms_worker set IsStationLeader=1 where WorkerCode='W100'");
            Harness.Exec("insert into sms_worker (WorkerCode,WorkerNo,WorkerName,OrganizeName,UseStatus) values ('W200','N200','Zhang','ORG01',1)");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,ServicePoint,Priority) values ('WD1','C1','608','ORG01',0),('WD2','C1','608','ORG02',0)");
            var rows = Get("api=GetDistributeOrder&pageSize=10&pageNum=1").Json["data"]["rows"];
            Assert.Equal(new[] { "WD1" }, rows.Select(r => (string)r["WorkOrderID"]).ToArray());
            Assert.Equal("W200", (string)Get("api=GetWorkerList&WorkOrderID=WD1&ServicePoint=ORG01").Json["data"]["WorkerList"][0]["WorkerCode"]);
            Assert.Equal("分配成功！", (string)Get("api=DistributeWorker&WorkOrderID=WD1&WorkCode=W200").Json["msg"]);
            Assert.Equal("W200|731|W100", Harness.Scalar<string>("select concat(WorkerID,'|',Status,'|',DispatchWorkerID) from sms_WorkOrder where WorkOrderID='WD1'"));
            Assert.Equal("请先选择服务网点", (string)Get("api=GetWorkerList&WorkOrderID=WD1").Json["msg"]);
        }

        [Fact]
        public void TechnicianChecksInAndSubmitsTheServiceForm()
        {
            Harness.Clear("sms_WorkOrderLoactionApply", "sms_WorkOrderInfo", "sys_config");
            Harness.Exec("insert into sys_config (SettingCode,SettingValue) values ('locationDistance','500')");
            Order("WS1", "731", "W100");
            Assert.Equal("打卡成功！", (string)Post("api=SubmitLoactionInfo&WorkOrderID=WS1&lat=31.2&lng=121.4&Address=Here&status=1&distance=800").Json["msg"]);
            Assert.Equal("0", Harness.Scalar<string>("select LocationResult from sms_WorkOrderLoactionApply where WorkOrderID='WS1' and WorkerCode='W100'"));
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,RowId,TypeCode,Title) values ('WS1','R1','727','Body code')");
            var id = Harness.Scalar<int>("select ID from sms_WorkOrderInfo where WorkOrderID='WS1'");
            Assert.Equal("1", (string)Get("api=SubWorkInfoMsg&WorkOrderID=WS1&Remark=done&msg=[{\"ID\":\"" + id + "\",\"Content\":\"SN9\"}]").Json["status"]);
            Assert.Equal("SN9", Harness.Scalar<string>("select Content from sms_WorkOrderInfo where ID=@0", id));
            Assert.Equal("工单信息有误，请刷新后重试", (string)Get("api=SubWorkInfoMsg&WorkOrderID=WS1&msg=[{\"ID\":\"0\"}]").Json["msg"]);
            Assert.Equal("基本信息不全,请重新提交！", (string)Post("api=SubmitLoactionInfo").Json["msg"]);
        }

        [Fact]
        public void TechnicianCollectsPaymentAndFinishes()
        {
            Harness.Clear("sys_WXPushRecord");
            Order("WS1", "731", "W100");
            Harness.Exec("update sms_WorkOrder set GetUserFee=12.5 where WorkOrderID='WS1'");
            Assert.Equal("1", (string)Get("api=GetPayList&WorkOrderID=WS1").Json["status"]);
            var pay = Harness.Http("/API/WorkOrderHandler.ashx?api=QRCodePay&WorkOrderID=WS1&token=" + token);
            Assert.Contains("WS1", Harness.Scalar<string>("select PayOrderNum from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("1", (string)pay.Json["status"]);
            Assert.False((bool?)Get("api=GetIsPay&WorkOrderID=WS1").Json["data"]["IsPay"] ?? false);
            Assert.Equal("完成工单成功！", (string)Get("api=FinishOrder&WorkOrderID=WS1&UserRate=5&UserSign=s.png&orderList=[]").Json["msg"]);
            Assert.Equal("617", Harness.Scalar<string>("select Status from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("工单号不可为空！", (string)Get("api=GetPayList").Json["msg"]);
        }

        [Fact]
        public void TechnicianSuspendsAndResumesAnOrder()
        {
            Harness.Clear("sms_PendingApply");
            Order("WS1", "731", "W100");
            Assert.Equal("1", (string)Get("api=GetPendingReason").Json["status"]);
            Assert.Equal("操作成功！", (string)Post("api=PausedWorkOrder&WorkOrderID=WS1&Reason=R1&Remark=wait").Json["msg"]);
            Assert.Equal("614|R1|备注:wait", Harness.Scalar<string>("select concat(Status,'|',PendingType,'|',PendingApplyRemark) from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_PendingApply where WorkOrderID='WS1' and Reason='R1'"));
            Assert.Equal("WS1", (string)Get("api=GetPendingApply&pageSize=10&pageNum=1").Json["data"]["rows"][0]["WorkOrderID"]);
            Assert.Equal("工单非可挂起状态", (string)Post("api=PausedWorkOrder&WorkOrderID=WS1&Reason=R1").Json["msg"]);
            Assert.Equal("操作成功！", (string)Post("api=RecoveryPendingApply&ID=WS1").Json["msg"]);
            Assert.Equal("613", Harness.Scalar<string>("select Status from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("撤销失败,请稍后重试！", (string)Post("api=RecoveryPendingApply&ID=WS1").Json["msg"]);
        }

        [Fact]
        public void WorkerCreatesAnAfterSalesOrderBySerial()
        {
            Harness.Clear("gc_WorkOrder", "gc_WorkOrderWorkerMembers");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,DeviceCode) values ('WS1','C1','617','SN1')");
            Assert.Equal("WS1", (string)Get("api=GetWorkOrderBySerialNum&SerialNum=SN1").Json["data"][0]["workorderid"]);
            Harness.Exec("insert into gc_WorkOrder (WorkOrderID,DeviceNo,ServiceType,Status,ServicePoint,UserName,CreateDate) values ('GC1','SN1','116','617','ORG01','Li',now())");
            var created = Post("api=CreateOrder&SerialNum=SN1&ServiceType=117").Json["data"];
            Assert.Equal("117|608|Li", Harness.Scalar<string>("select concat(ServiceType,'|',Status,'|',UserName) from gc_WorkOrder where WorkOrderID=@0", (string)created["WorkOrderID"]));
            Assert.Equal("不存在此序列码，该设备未被纳入系统内！", (string)Post("api=CreateOrder&SerialNum=SN2&ServiceType=117").Json["msg"]);
        }

        [Fact]
        public void KingdeeSetsTheBodyCodeAndSendsPictures()
        {
            Harness.Clear("sms_WorkOrderInfo");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status,SaleOrderNum) values ('WS1','C1','731','XS1')");
            Harness.Exec("insert into sms_WorkOrderProducts (BillNo,RowId,FEntryID) values ('WS1','R1',7)");
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,RowId,TypeCode,Title,Num) values ('WS1','R1','727','Body',null),('WS1','R1','1096','Len',4),('WS1','R1','661','Door',null)");
            var answer = Harness.Get(new WorkOrderHandler(), "api=SetProductCode&data={\"FEntryID\":7,\"F_calbevo_IMEI\":\"AB12\"}").Json;
            Assert.Equal("succeed", (string)answer["message"]);
            Assert.Equal("AB12", Harness.Scalar<string>("select SerialNum from sms_WorkOrderInfo where TypeCode='727'"));
            Assert.Equal("机身码格式不符合规范，长度必须为4位", (string)Harness.Get(new WorkOrderHandler(), "api=SetProductCode&data={\"FEntryID\":7,\"F_calbevo_IMEI\":\"AB1\"}").Json["message"]);
            Assert.Equal("无法找到FEntryID对应的设备信息", (string)Harness.Get(new WorkOrderHandler(), "api=SetProductCode&data={\"FEntryID\":8}").Json["message"]);
            KingdeeData.FileService.Files["WS1/F1"] = "/pic/door.jpg";
            answer = Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderImage&data=[{\"FBillNo\":\"XS1\",\"FPictureName\":\"Door\",\"FileId\":\"F1\"}]").Json;
            Assert.Equal("succeed", (string)answer["message"]);
            Assert.Equal("/pic/door.jpg", Harness.Scalar<string>("select Pic from sms_WorkOrderInfo where TypeCode='661'"));
            Assert.Equal("该工单不存在", (string)Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderImage&data=[{\"FBillNo\":\"XS9\"}]").Json["message"]);
        }

        [Fact]
        public void ConsumerAnswersTheQuestionnaire()
        {
            Harness.Clear("sms_WorkReview", "sms_QuestionReview", "sms_QuestionAnswer", "sms_QuestionOptionMap");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,Status) values ('WO9','C1','790')");
            Harness.Exec("insert into sms_WorkReview (WorkReviewID,WorkOrderID) values ('RV1','WO9')");
            Harness.Exec("insert into sms_QuestionReview (QuestionNo,QuestionType,Title) values ('Q1','T','Happy?')");
            Harness.Exec("insert into sms_QuestionAnswer (WorkReviewID,QuestionNo) values ('RV1','Q1')");
            Harness.Exec("insert into sms_QuestionOptionMap (QuestionNo,OptionID,OptionText,score,Sort) values ('Q1','A','Yes',5,1)");
            var info = Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderReviceInfo&WorkOrderID=WO9").Json["data"];
            Assert.Equal("RV1|13800000001|Yes", (string)info["ReviewNo"] + "|" + info["Mobile"] + "|" + info["Options"][0]["answerOptionList"][0]["OptionText"]);
            var submit = "api=SubmitQuestionAnswer&WorkOrderID=WO9&WorkReviewID=RV1&Remark=ok&Answer=" + Uri.EscapeDataString("[{\"QuestionNo\":\"Q1\",\"Answer\":\"A\"}]");
            Assert.Equal("操作成功", (string)Harness.Post(new WorkOrderHandler(), "", submit).Json["msg"]);
            Assert.Equal("A", Harness.Scalar<string>("select Answer from sms_QuestionAnswer where WorkReviewID='RV1' and QuestionNo='Q1'"));
            Assert.Equal("您已参与答题,谢谢合作！", (string)Harness.Post(new WorkOrderHandler(), "", submit).Json["msg"]);
            Assert.Equal("非法工单信息", (string)Harness.Get(new WorkOrderHandler(), "api=GetWorkOrderReviceInfo&WorkOrderID=X1").Json["msg"]);
        }

        [Fact]
        public void SendBackReDispatchAndRemoteFeeRules()
        {
            Harness.Clear("sms_PendingApply", "sms_RemoteFeeApply", "sms_WorkOrderWorkTime");
            Order("WS1", "731", "W100");
            Order("WS2", "617", "W100");
            Order("WS3", "731", "W200");
            Assert.Equal("操作成功！", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS1&Reason=R2&Remark=far").Json["msg"]);
            Assert.Equal("788", Harness.Scalar<string>("select Status from sms_WorkOrder where WorkOrderID='WS1'"));
            Assert.Equal("Back", Harness.Scalar<string>("select ApplyType from sms_PendingApply where WorkOrderID='WS1'"));
            Assert.Equal("该工单已经退回!", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS1&Reason=R2").Json["msg"]);
            Assert.Equal("该工单状态为已完工或已关单或质控审核或财务审核，暂无法退回", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS2").Json["msg"]);
            Assert.Equal("该工单已经分配给其他师傅，无法进行退回", (string)Post("api=ReturnWorkOrder&WorkOrderID=WS3").Json["msg"]);
            Assert.Equal("工单信息异常", (string)Post("api=ReturnWorkOrder&WorkOrderID=WX").Json["msg"]);
            Assert.Equal("操作成功！", (string)Post("api=ApplyRemoteFee&WorkOrderID=WS3&Fee=30&Distance=12").Json["msg"]);
            Assert.Equal(30m, Harness.Scalar<decimal>("select Fee from sms_RemoteFeeApply where WorkOrderID='WS3'"));
            Assert.Equal("已申请远程费,不可重复申请!", (string)Post("api=ApplyRemoteFee&WorkOrderID=WS3&Fee=30").Json["msg"]);
        }
    }
}
