/*
 * Tests GCWorkOrderHandler, the project order API: dashboard counts, lists and details, assignment
 * and return, creating and completing orders with members' work shares, audits, material returns
 * and reference codes. The constructor signs in L1 of ORG1 and makes that worker a station leader,
 * adds technicians T1 (ORG2), T2 (ORG1) and T3 (ORG3 under another parent), GC industry types I1
 * and I2 plus non-GC M9, GC service types 9 and 10 enabled and 16 disabled, and orders G1 to G4 of
 * project P1. Get and Post add the token and Status reads an order's status. Seed statuses: 608
 * open, 617 finished; G3 has no worker and is in I2.
 */
using System;
using System.Linq;
using System.Web;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>Project orders: L1 is the station leader (and a technician), T1 and T2 technicians.</summary>
    [Collection("db")]
    public class GCWorkOrderHandlerTests
    {
        /// <summary>
        /// Token of L1, who is both station leader and technician in these tests.
        /// </summary>
        private readonly string token;

        /// <summary>
        /// A fresh instance per test, so every test starts from these four orders.
        /// </summary>
        public GCWorkOrderHandlerTests()
        {
            Harness.Clear("gc_WorkOrder", "gc_WorkOrderWorkerMembers", "gc_WorkOrderMaterials", "gc_ProjectList", "sms_PendingApply", "sms_Questionnaire",
                "sms_WorkOrderInfo", "sms_serviceLog", "sys_code", "sms_materialType", "sys_organize");
            token = Harness.SignIn("L1", "ORG1");
            // The update has no where clause, so it touches every sms_worker row present at this
            // point, before T1 to T3 are inserted.
            Harness.Exec("update sms_worker set WorkerName='张三',IsStationLeader=1,UseStatus=1,JobStatus=1,AuditState='passed'");
            // ORG1 and ORG2 share parent P while ORG3 is under Q; GetWorkerList is expected to
            // return L1, T1 and T2 but not T3.
            Harness.Exec("insert into sms_worker (WorkerCode,WorkerNo,WorkerName,OrganizeName,UseStatus,JobStatus,AuditState) values "
                + "('T1','N1','李四','ORG2',1,1,'passed'),('T2','N2','王五','ORG1',1,1,'passed'),('T3','N3','Out','ORG3',1,1,'passed')");
            Harness.Exec("insert into sys_organize (OrganizeCode,ParentCode) values ('ORG1','P'),('ORG2','P'),('ORG3','Q')");
            Harness.Exec("insert into sms_materialType (MaterialType,MaterialTypeName,GCType) values ('I1','Heating',1),('I2','Water',1),('M9','Filter',0)");
            // S16 is disabled and S10 has a null parent; SysCode is expected to list only values 9
            // and 10.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value,IsEnable,ParentCode) values ('S09','GCServiceType','Install','9',1,''),"
                + "('S10','GCServiceType','Maintain','10',1,null),('S16','GCServiceType','Old',16,0,null),('C1','CourierCompany','SF','SF',1,null)");
            // G1 and G4 are L1's (open, finished), G2 is T1's, G3 has no worker and is in I2.
            Order("G1", "L1", "608", "9");
            Order("G2", "T1", "608", "10");
            Order("G3", null, "608", "10", "I2");
            Order("G4", "L1", "617", "9");
        }

        /// <summary>
        /// DeviceNo is D plus the ID (G2 gets DG2), later used as a serial number; ServicePoint
        /// ORG1, Assigner L1, AssignTime and CreateDate now, industry I1 by default.
        /// </summary>
        private static void Order(string id, string worker, string status, string type, string industry = "I1") =>
            Harness.Exec("insert into gc_WorkOrder (WorkOrderID,ProjectNO,DeviceNo,IndustryType,ServiceType,ServicePoint,StandCode,WorkerCode,Assigner,AssignTime,Status,Address,UserName,UserPhone,CreateDate) "
                + "values (@0,'P1',@1,@2,@3,'ORG1','L1',@4,'L1',@5,@6,'Road 1','Zhao','139',@5)", id, "D" + id, industry, type, worker, DateTime.Now, status);

        private JObject Get(string query) => Harness.Get(new GCWorkOrderHandler(), "token=" + token + "&" + query).Json;

        /// <summary>
        /// No query string: the api name and the token go in the form body with the other fields.
        /// </summary>
        private JObject Post(string body) => Harness.Post(new GCWorkOrderHandler(), "", "token=" + token + "&" + body).Json;

        private static string Status(string id) => Harness.Scalar<string>("select Status from gc_WorkOrder where WorkOrderID=@0", id);

        [Fact]
        public void DashboardCounts()
        {
            // Keys are service type values plus 999 for the total; only G1 (type 9) is counted, as
            // G4 is finished, G2 is T1's and G3 has no worker.
            Assert.Equal(new JObject { ["9"] = "1", ["10"] = "0", ["13"] = "0", ["16"] = "0", ["999"] = "1" }, Get("api=GetWorkTypeCount")["data"]);
            // The 10 count comes from G3, the one order without a worker.
            Assert.Equal("1", (string)Get("api=GetDistributeWorkCount")["data"]["10"]);
            var again = Get("api=GetDistributeAgainWorkCount")["data"];
            // G1 (9) and G2 (10) are open and assigned, giving 1, 1 and a total of 2.
            Assert.Equal(new[] { "1", "1", "2" }, new[] { (string)again["9"], (string)again["10"], (string)again["999"] });
            var stats = Get("api=GetStaticDistributeData&flagtime=0")["data"];
            // Each worker's row is matched by tel, the worker code; L1's data array is expected as
            // [1,1,0,0].
            Assert.Equal("[1,1,0,0]", stats.Single(s => (string)s["tel"] == "L1")["data"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("李四", (string)stats.Single(s => (string)s["tel"] == "T1")["Name"]);
            // Finished counts: only G4, type 9.
            Assert.Equal(new JObject { ["9"] = "1", ["10"] = "0", ["13"] = "0", ["16"] = "0", ["999"] = "1" }, Get("api=GetFinishWorkTypeCount")["data"]);
            Assert.Equal("1", (string)Get("api=GetAuditWorkTypeCount")["data"][0]["Count"]);
            var codes = Get("api=SysCodeCount&servicecode=GCServiceType")["data"];
            Assert.Equal(new[] { 0, 1 }, codes.Select(c => (int)c["tit"]));
        }

        [Fact]
        public void TechnicianListsAndOpensOrders()
        {
            Harness.Exec("insert into gc_ProjectList (ProjectNO,ProjectName) values ('P1','Tower')");
            Assert.Equal("Tower", (string)Get("api=ProjectList")["data"][0]["ProjectName"]);
            // Open I1 orders of the caller: just G1.
            var unfinished = Get("api=GetGCUnFinishWork&sort=1&industrytype=I1")["data"];
            Assert.Equal("1", (string)unfinished["total"]);
            Assert.Equal("Install", (string)unfinished["rows"][0]["ServiceTypeName"]);
            // condition is a URL-encoded JSON filter on the order's fields.
            Assert.Equal("G1", (string)Get("api=GetUnFinishWork&condition=" + HttpUtility.UrlEncode("{\"ServiceType\":\"9\"}"))["data"]["rows"].Single()["WorkOrderID"]);
            Assert.Equal("G4", (string)Get("api=GetGCFinishWork")["data"]["rows"].Single()["WorkOrderID"]);
            // Content matches the device number, DG4 for G4.
            Assert.Equal("G4", (string)Get("api=GetHistoryWork&projectno=P1&Content=DG4")["data"]["rows"].Single()["WorkOrderID"]);
            Assert.Equal("G4", (string)Get("api=GetWorkOrderListByStatus&auditstatus=audit")["data"]["rows"].Single()["WorkOrderID"]);
            Assert.Equal(new[] { 1, 0 }, Get("api=GetGCAuditWorkTypeList&auditstatus=audit")["data"].Select(t => (int)t["Count"]));
            Assert.Equal("1", (string)Get("api=GetGCFinishedWorkTypeList")["data"][0]["Count"]);
            // Open orders without a worker per industry: none in I1, G3 in I2.
            var unsigned = Get("api=GetGCUnSignWorkTypeList&audit=0")["data"];
            Assert.Equal(new[] { "I1", "I2" }, unsigned.Select(t => (string)t["IndustryType"]));
            Assert.Equal(new[] { 0, 1 }, unsigned.Select(t => (int)t["Count"]));

            // The detail resolves T1's name and I1's type name.
            var detail = Get("api=GetWorkOrderDetail&WorkOrderID=G2")["data"];
            Assert.Equal("李四", (string)detail["WorkerName"]);
            Assert.Equal("Heating", (string)detail["IndustryTypeName"]);
            var device = Get("api=GetDeviceInfoByNo&ProjectNO=P1&DeviceNo=DG2")["data"];
            Assert.Equal("Road 1", (string)device["Address"]);
            Assert.Equal(1, (int)device["Lock"]);
            // GetServiceRule returns info items grouped, each group holding its Items.
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,TypeCode,Content) values ('G4','Pressure','3bar')");
            Assert.Equal("3bar", (string)Get("api=GetServiceRule&WorkOrderID=G4")["data"][0]["Items"][0]["Content"]);
        }

        [Fact]
        public void LeaderAssignsAndTechnicianReturnsOrders()
        {
            // G3 is the only order without a worker.
            Assert.Equal("G3", (string)Get("api=GetDistributeOrder")["data"]["rows"].Single()["WorkOrderID"]);
            var workers = Get("api=GetWorkerList")["data"];
            // index is the initial letter of each worker's name: Z, L and W for L1, T1 and T2.
            Assert.Equal(new[] { "L1:Z", "T1:L", "T2:W" }, workers.Select(w => (string)w["id"] + ":" + (string)w["index"]).OrderBy(w => w));

            // Assigning sets the order's worker and adds that worker as leader member with Rate
            // 100.
            Assert.Equal("分配成功！", (string)Post("api=DistributeWorker&WorkOrderID=G3&WorkCode=T2")["msg"]);
            Assert.Equal("T2", Harness.Scalar<string>("select WorkerCode from gc_WorkOrder where WorkOrderID='G3'"));
            Assert.Equal("T2", Harness.Scalar<string>("select WorkerCode from gc_WorkOrderWorkerMembers where WorkOrderID='G3' and IsLeader=1 and Rate=100"));
            // After assignment G1, G2 and G3 all appear for reassignment.
            Assert.Equal(3, Get("api=GetDistributeOrderAgain")["data"]["rows"].Count());

            Harness.Exec("insert into sys_code (Code,CodeType,Text) values ('R1','BackReason','Too far')");
            // Returning puts G1 in 788 and stores the reason's text in sms_PendingApply; a second
            // return and an unknown order are refused.
            Assert.Equal("操作成功！", (string)Post("api=ReturnWorkOrder&WorkOrderID=G1&Reason=R1&Remark=busy")["msg"]);
            Assert.Equal("788", Status("G1"));
            Assert.Equal("Too far", Harness.Scalar<string>("select Reason from sms_PendingApply where WorkOrderID='G1'"));
            Assert.Equal("该工单已经退回!", (string)Post("api=ReturnWorkOrder&WorkOrderID=G1&Reason=R1")["msg"]);
            Assert.Equal("工单信息异常", (string)Post("api=ReturnWorkOrder&WorkOrderID=NONE")["msg"]);
        }

        [Fact]
        public void TechnicianCreatesAndCompletesAnOrderWithHisTeam()
        {
            // Creating from serial DG2 takes G2's address; the new order gets an ID of GC plus
            // yyyyMMdd, worker L1 and status 608, although type 16 is disabled in sys_code.
            var created = Post("api=CreateOrder&SerialNum=DG2&ServiceType=16")["data"];
            var id = (string)created["WorkOrderID"];
            Assert.StartsWith("GC" + DateTime.Now.ToString("yyyyMMdd"), id);
            Assert.Equal(new[] { "L1", "Road 1", "608" }, new[] { (string)created["WorkerCode"], (string)created["Address"], (string)created["Status"] });
            // A second create for the same serial and type returns the same order ID.
            Assert.Equal(id, (string)Post("api=CreateOrder&SerialNum=DG2&ServiceType=16")["data"]["WorkOrderID"]);

            // msg carries info items by TypeCode and a Members list; Pressure is stored in
            // sms_WorkOrderInfo and T2 joins the team.
            var msg = HttpUtility.UrlEncode("{\"Pressure\":\"3bar\",\"Members\":[\"T2\"]}");
            Assert.Equal("操作成功！", (string)Post("api=SubWorkInfoMsg&WorkOrderID=" + id + "&Remark=done&Address=Road 2&msg=" + msg)["msg"]);
            Assert.Equal("617", Status(id));
            Assert.Equal("3bar", Harness.Scalar<string>("select Content from sms_WorkOrderInfo where WorkOrderID=@0 and TypeCode='Pressure'", id));
            // Submitting sets 617 and a second submit is refused.
            Assert.Equal("该工单已提交！", (string)Post("api=SubWorkInfoMsg&WorkOrderID=" + id + "&msg=" + msg)["msg"]);

            var members = Get("api=GetWorkerMembers&workorderid=" + id)["data"];
            Assert.Equal(new[] { "L1", "T2" }, members.Select(m => (string)m["WorkerCode"]));
            // Builds membersRadio from the two members' IDs in the order returned, L1 first, and
            // their share strings.
            string Rates(string a, string b) => HttpUtility.UrlEncode("{\"membersRadio\":[{\"id\":" + members[0]["ID"] + ",\"radio\":\"" + a + "\"},{\"id\":" + members[1]["ID"] + ",\"radio\":\"" + b + "\"}]}");
            // 50 + 40 = 90 is refused for not reaching 100, an empty share is refused by the
            // worker's name, and 60 + 40 is stored.
            Assert.Equal("目前工作量总和为90%,未达到100%", (string)Post("api=UpdateWorkerMembersRadio&WorkOrderID=" + id + "&membersRadio=" + Rates("50", "40"))["msg"]);
            Assert.Equal("王五设置的比例不能为空", (string)Post("api=UpdateWorkerMembersRadio&WorkOrderID=" + id + "&membersRadio=" + Rates("60", ""))["msg"]);
            Assert.Equal("1", (string)Post("api=UpdateWorkerMembersRadio&WorkOrderID=" + id + "&membersRadio=" + Rates("60", "40"))["status"]);
            Assert.Equal(40, Harness.Scalar<int>("select Rate from gc_WorkOrderWorkerMembers where WorkerCode='T2'"));
        }

        [Fact]
        public void SupervisorAuditsOrders()
        {
            Order("G5", "T1", "617", "10");
            // Passing G4 sets 786 and adds a questionnaire for G4's worker L1; rejecting G5 sets
            // 618; each audit adds one ORG1 service log.
            Assert.Equal("操作成功！", (string)Post("api=AuditWorkOrder&WorkOrderID=G4&AuditState=passed&AuditReason=ok")["msg"]);
            Assert.Equal("786", Status("G4"));
            Assert.Equal("L1", Harness.Scalar<string>("select WorkerCode from sms_Questionnaire where WorkOrderID='G4'"));
            Post("api=AuditWorkOrder&WorkOrderID=G5&AuditState=rejected&AuditReason=bad");
            Assert.Equal("618", Status("G5"));
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_serviceLog where OperateOrgnaize='ORG1'"));
            var counts = Get("api=GetAuditWorkTypeCount")["data"];
            Assert.Equal(new[] { 0, 1, 1 }, counts.Select(c => (int)c["Count"]));
        }

        [Fact]
        public void TechnicianReturnsProjectMaterials()
        {
            // Only M1's line is audited as passed, so it is the one line listed.
            Harness.Exec("insert into gc_WorkOrderMaterials (WorkOrderID,GoodNo,Name,Num,AuditState) values ('G4','M1','Pipe',5,'passed'),('G4','M2','Valve',1,null)");
            var line = Get("api=GetGcWorkOrderMaterials&WorkOrderID=G4")["data"].Single();
            Assert.Equal("Pipe", (string)line["Name"]);
            // material is a JSON array of {ID, Num} naming the line and how many to send back.
            string Apply(int num) => (string)Post("api=ApplyGcMaterialRecycle&WorkOrderID=G4&LogisticsCompany=SF&remark=r&material="
                + HttpUtility.UrlEncode("[{\"ID\":" + line["ID"] + ",\"Num\":" + num + "}]"))["msg"];
            // Returning 2 of 5 succeeds; asking for 4 more exceeds the 3 left and fails, so
            // BackNum stays 2.
            Assert.Equal("操作成功", Apply(2));
            Assert.Equal("操作失败", Apply(4));
            Assert.Equal(2, Harness.Scalar<int>("select BackNum from gc_WorkOrderMaterials where GoodNo='M1'"));
            // ExpressCompany answers without a token.
            Assert.Equal("SF", (string)Harness.Get(new GCWorkOrderHandler(), "api=ExpressCompany").Json["data"].Single()["value"]);

            // Finishing with express number, company and signature marks the returned lines
            // delivered; without those fields it fails.
            Assert.Equal("1", (string)Post("api=FinishBackMaterial&WorkOrderID=G4&ExpressNumber=SF1&ExpressSelectValue=SF&UserSign=sig")["data"]);
            Assert.Equal("delivered", Harness.Scalar<string>("select BackState from gc_WorkOrderMaterials where GoodNo='M1'"));
            Assert.Equal("操作失败", (string)Post("api=FinishBackMaterial&WorkOrderID=G4")["msg"]);
        }

        [Fact]
        public void ReferenceDataForProjectOrders()
        {
            Assert.Equal(new[] { "9", "10" }, Get("api=SysCode&servicecode=GCServiceType")["data"].Select(c => (string)c["Value"]));
            // Order counts per GC industry: I1 has G1, G2 and G4, I2 has G3; M9 is not a GC type.
            Assert.Equal(new[] { 3, 1 }, Get("api=GetGCIndustryType")["data"].Select(i => (int)i["Count"]));
            var types = Get("api=GetGCServiceType&IndustryType=I1")["data"];
            // Under I1, Install counts G1 and G4, Maintain counts G2.
            Assert.Equal(new[] { "Install:2", "Maintain:1" }, types.Select(t => (string)t["Text"] + ":" + (string)t["Count"]));
        }

        [Fact]
        public void EmptyFieldsAndUnknownOrdersGetTheirAnswers()
        {
            // Each empty field and unknown order answers with its own message and no data.
            Assert.Equal("工单号不可为空！", (string)Post("api=DistributeWorker&WorkCode=T1")["msg"]);
            Assert.Equal("工单不存在！", (string)Post("api=DistributeWorker&WorkOrderID=NONE&WorkCode=T1")["msg"]);
            Assert.Equal("工单号不可为空！", (string)Post("api=AuditWorkOrder&AuditState=passed")["msg"]);
            Assert.Equal("工单号不可为空！", (string)Get("api=GetWorkOrderDetail")["msg"]);
            Assert.Equal("工单编码出错", (string)Get("api=GetServiceRule")["msg"]);
            Assert.Equal("序列号不可为空！", (string)Post("api=CreateOrder&ServiceType=9")["msg"]);
            Assert.Equal("不存在此序列码，该设备未被纳入系统内！", (string)Post("api=CreateOrder&SerialNum=X&ServiceType=9")["msg"]);
            Assert.Equal("服务类型不可为空！", (string)Post("api=CreateOrder&SerialNum=DG1")["msg"]);
            // G2 belongs to T1, so L1 cannot submit its work.
            Assert.Equal("该工单不是您的工单！", (string)Post("api=SubWorkInfoMsg&WorkOrderID=G2&msg={}")["msg"]);
            Assert.Equal("编码不能为空！", (string)Get("api=SysCode")["msg"]);
            Assert.Equal("行业分类不能为空", (string)Get("api=GetGCServiceType")["msg"]);
            Assert.Equal("参数不能为空", (string)Get("api=GetDeviceInfoByNo&ProjectNO=P1")["msg"]);
            // An empty material array is refused before any line is read.
            Assert.Equal("退货物料信息不可为空", (string)Post("api=ApplyGcMaterialRecycle&WorkOrderID=G4&material=[]")["msg"]);
        }
    }
}
