using System;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class AgentHandlerTests
    {
        const string Hq = "13900001101", Dealer = "13900001102";

        public AgentHandlerTests()
        {
            Harness.Clear("sys_user", "sys_organize", "sys_warehouse", "sys_warehouseOrganizeMap", "sms_material", "wsi_warehouseStock", "psi_AgentShoppingCart",
                "psi_transfersapply", "psi_transfersapplyGoods", "psi_transferOut", "psi_transferOutGoods", "psi_transfer", "psi_transferGoods", "sys_WebMessage",
                "sms_Consumer", "sms_ConsumerAddress", "sms_InterestedConsumer", "app_error_log", "sms_WXRepair", "Sms_MessageToUser", "sms_WorkOrder", "sys_code",
                "sms_Announcement", "sms_NoticeType", "sms_Announcemententry", "sms_workerLocation", "sys_userOrganizeMapLook", "sms_maintainLog");
            Harness.Exec("insert into sys_user (UserCode,UserId,UserName,OrganizeCode,IsEnable) values (@0,@0,'HQ man','HQ',1),(@1,@1,'Dealer','D1',1)", Hq, Dealer);
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,UperOrganize,IsValidPoint) values ('HQ','Head office','',1),('D1','Dealer one','HQ',1)");
            Harness.Exec("insert into sys_warehouse (WarehouseCode,WarehouseName,ParentCode) values ('WH','HQ store',null),('WD','Dealer store','WH')");
            Harness.Exec("insert into sys_warehouseOrganizeMap (WarehouseCode,OrganizeCode) values ('WH','HQ'),('WD','D1')");
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,SalePrice,Deleted,IsEnable) values ('M1','Filter',10,0,1)");
            Harness.Exec("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values ('WH','M1',5)");
        }

        static Answer Post(string key, object body, string token = null) =>
            Harness.Post(new AgentHandler(), "api=" + key + (token == null ? "" : "&token=" + token), JObject.FromObject(body).ToString(), "application/json");
        static Answer Get(string query) => Harness.Get(new AgentHandler(), query);
        static int Stock(string warehouse) => Harness.Scalar<int?>("select StockNum from wsi_warehouseStock where WarehouseCode=@0 and MaterialCode='M1'", warehouse) ?? 0;
        static string JsonOf(string s) => s.Trim('"');
        static string Ok(Answer a) { Assert.True((string)a.Json["status"] == "1", a.ToString()); return (string)a.Json["data"]; }

        [Fact]
        public void DealerBuysStockThroughApplicationAuditShipmentAndReceipt()
        {
            var bill = Ok(Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "2" } } }));
            Assert.Equal(20m, Harness.Scalar<decimal>("select TotalMoney from psi_transfersapply where BillNo=@0 and AuditState='wait' and OutWarehouse='WH'", bill));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sys_WebMessage where ConsumerID='HQ'"));

            var token = Harness.SignIn(Hq, "HQ");
            Assert.Equal("1", Ok(Get("api=StockCheckInAudit&ispass=1&billno=" + bill + "&reason=ok&token=" + token)));
            var outBill = Harness.Scalar<string>("select BillNo from psi_transferOut where SourceBillNo=@0 and ReceiveWarehouse='WD'", bill);
            Assert.Equal("1", Ok(Post("StockSendAudit", new { billno = outBill, logisticscompany = "SF", logisticsbillno = "SF1" }, token)));
            Assert.Equal(3, Stock("WH"));
            Assert.Equal("SF1", Harness.Scalar<string>("select LogisticsBillNo from psi_transferOut where BillNo=@0", outBill));

            token = Harness.SignIn(Dealer, "D1");
            Ok(Get("api=StockCheckInConfirm&ispass=1&billno=" + outBill + "&token=" + token));
            Assert.Equal(2, Stock("WD"));
            Assert.Equal("passed", Harness.Scalar<string>("select ApproveState from psi_transfer where SourceBillNo=@0", outBill));
        }

        [Fact]
        public void DealerFillsCartFromParentStockAndApplies()
        {
            Assert.Equal("0", Ok(Post("SubmitAgentShoppingCart", new { Moblie = Dealer, type = "1", warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "3" } } })));
            var page = Get("api=GetParentWarehouseMaterial&Type=1&Moblie=" + Dealer).Json["data"];
            Assert.Equal("M1|5|1", page["data"]["rows"].Single()["MaterialCode"] + "|" + page["data"]["rows"][0]["StockNum"] + "|" + page["ShoppingCartNum"]);
            Assert.Equal("3.00", (string)Get("api=GetAgentShoppingCart&type=1&warehouseType=1&Moblie=" + Dealer).Json["data"].Single()["Num"]);
            var bill = Ok(Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "3" } } }));
            Assert.Empty(Get("api=GetAgentShoppingCart&type=1&warehouseType=1&Moblie=" + Dealer).Json["data"]);
            Assert.Equal(bill, (string)Get("api=GetAgentAllTransfers&Moblie=" + Dealer).Json["data"]["rows"].Single()["BillNo"]);
            var detail = Get("api=GetAgentTransfersDetail&BillNo=" + bill + "&Moblie=" + Dealer).Json["data"]["Detail"];
            Assert.Equal("30.00|wait", detail["goods"].Single()["Money"] + "|" + detail["bill"]["AuditState"]);
            Assert.Equal("单据不存在!", (string)Get("api=GetAgentTransfersDetail&Moblie=" + Dealer).Json["msg"]);
        }

        [Fact]
        public void StockRulesRefuseEmptyListsAndRepeatedAudits()
        {
            var empty = Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new object[0] });
            Assert.Equal("提交物料信息异常!", (string)empty.Json["msg"]);
            Assert.Equal("账号不存在，请联系管理员!", (string)Post("SubmitTransfersapply", new { Moblie = "nobody", materials = new object[0] }).Json["msg"]);
            var bill = Ok(Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "1" } } }));
            var token = Harness.SignIn(Hq, "HQ");
            Ok(Get("api=StockCheckInAudit&ispass=1&billno=" + bill + "&token=" + token));
            Assert.Equal("0", (string)Get("api=StockCheckInAudit&ispass=1&billno=" + bill + "&token=" + token).Json["status"]);
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from psi_transferOut"));
        }

        [Fact]
        public void SellerAddsCustomerOnceAndProspectGoesToBothTables()
        {
            var token = Harness.SignIn(Dealer, "D1");
            var body = new { Name = "Wang", Mobile = "13700000001", DetailAddress = "Road 1" };
            Assert.Equal("1", Ok(Post("CreateCustomerBySeller", body, token)));
            Assert.Equal("1574", Harness.Scalar<string>("select B.TransferState from sms_Consumer A join sms_ConsumerAddress B on B.ConsumerID=A.ConsumerID where A.Mobile='13700000001' and A.Organize='D1' and B.BusinessMan=@0", Dealer));
            Assert.Equal("该手机号的客户已存在!", (string)Post("CreateCustomerBySeller", body, token).Json["msg"]);
            Assert.Equal("联系人姓名不能为空!", (string)Post("CreateCustomerBySeller", new { Mobile = "1" }, token).Json["msg"]);
            Ok(Post("CreateInterestedCustomerBySeller", new { Name = "Li", Mobile = "13700000002" }, token));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_InterestedConsumer where Mobile='13700000002' and Organize='D1'"));
            var cid = (string)Get("api=GetAgentInterestedConsumer&token=" + token).Json["data"]["rows"].Single()["KHItem"]["ConsumerID"];
            Assert.Equal("1", Ok(Post("CreateInterestedFollow", new { ConsumerID = cid, NowRemark = "called", NextRemark = "visit", NowFollowDate = "2024-05-01", NextFollowDate = "2024-05-08", InterestedDegree = "A" }, token)));
            var prospect = Get("api=GetDetailInterestedConsumer&ConsumerID=" + cid + "&token=" + token).Json["data"];
            Assert.Equal("Li|visit", prospect["Detail"]["Name"] + "|" + prospect["CustomerFollow"].Single()["NextRemark"]);
            var customer = (string)Get("api=GetAgentConsumer&token=" + token).Json["data"]["item"].Single()["item"]["ConsumerID"];
            Assert.Equal("Road 1", (string)Get("api=GetDetailConsumer&ConsumerID=" + customer + "&token=" + token).Json["data"]["Addresses"].Single()["DetailAddress"]);
            Assert.Equal("1", Ok(Post("AddConsumerMaintain", new { ConsumerID = customer, ConsumerAddressID = "1", Content = "filter check", NextMaintainTime = "2030-01-01" }, token)));
            var log = Get("api=GetConsumerMaintainDetail&ID=" + Harness.Scalar<int>("select ID from sms_maintainLog where ConsumerID=@0", customer) + "&token=" + token).Json["data"]["maintainDetail"];
            Assert.Equal("filter check|619|Road 1", log["Content"] + "|" + log["ReviewStatus"] + "|" + log["DetailAddress"]);
            Assert.Equal("意向客户编码不能为空!", (string)Get("api=GetDetailInterestedConsumer&token=" + token).Json["msg"]);
        }

        [Fact]
        public void DealerBooksServiceAndTracksWorkOrders()
        {
            var booking = new { Mobile = "13700000003", ContactMobile = "13700000004", consumerName = "Zhao", SaleManMobile = Dealer, SaleManName = "Dealer",
                BuyDate = "2024-05-01 10:00", Type = "az", Address = "Road 3", AddressArea = "110101", Model = "RO-1,", Remark = "new house", InstallMan = "L1" };
            var repair = JsonOf(Ok(Post("SubmitRepairSaleMan", booking)));
            Assert.Equal("116|安装|13700000004|RO-1|D1|L1", Harness.Scalar<string>("select concat(Type,'|',TypeName,'|',ContactMobile,'|',Model,'|',Organize,'|',WorkerCode) from sms_WXRepair where RepairOrder=@0", repair));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from Sms_MessageToUser where WorkOrderID=@0 and MessageType='120'", repair));
            var token = Harness.SignIn(Dealer, "D1");
            var list = Get("api=GetAgentRepairList&token=" + token).Json["data"];
            Assert.Equal(repair, (string)list["list"][0]["RepairOrder"]);

            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Organize) values ('C1','Zhao','13700000003','D1')");
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value) values ('116','ServiceType','安装','116'),('S1','WorkOrderStatus','Open','S1')");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,ServicePoint,ServiceType,Status,CreateDate) values ('W1','C1','D1','116','S1',now()),('W2','C2','D9','116','S1',now())");
            var orders = Get("api=GetWorkOrderList&Status=S1&token=" + token).Json["data"];
            Assert.Equal("W1", (string)orders["rows"].Single()["ServiceNumber"]);
            var detail = Get("api=GetWorkOrderDetail&ServiceNumber=W1&token=" + token).Json["data"];
            Assert.Equal("安装|Zhao", detail["ServiceTypeName"] + "|" + detail["Name"]);

            token = Harness.SignIn("13900001103", "D100");
            Harness.Exec("insert into sys_user (UserCode,UserName,OrganizeCode,IsEnable) values ('13900001103','Boss','D100',1)");
            Harness.Exec("insert into sms_worker (WorkerCode,WorkerName,OrganizeName,IsStationLeader,UseStatus) values ('L1','Leader','D10001',1,1),('L2','Helper','D10001',0,1)");
            Assert.Equal("L1", (string)Get("api=GetInstallMan&token=" + token).Json["data"].Single()["value"]);
        }

        [Fact]
        public void ServiceBookingRules()
        {
            Assert.Equal("请选择上门时间后在进行填写", (string)Post("SubmitRepairSaleMan", new { Mobile = "1", Type = "az" }).Json["msg"]);
            Assert.Equal("操作失败", (string)Post("SubmitRepairSaleMan", new { Mobile = "1", BuyDate = "2024-05-01" }).Json["msg"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_WXRepair"));
            Assert.Equal("机构信息有误!", (string)Get("api=GetWorkOrderList&token=" + Harness.SignIn("nobody", "X")).Json["msg"]);
        }

        [Fact]
        public void DealerReadsMessagesAnnouncementsAndCasesAndClocksIn()
        {
            var token = Harness.SignIn(Dealer, "D1");
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value) values ('AM1','AgentMessageType','Stock','1'),('T1','NoticeTags','Tip','T1')");
            Harness.Exec("insert into sys_WebMessage (Title,OrderType,ConsumerID,HasCheck,CreateDate) values ('a','1','D1',0,now()),('b','1','D1',0,now()),('c','1','HQ',0,now())");
            Assert.Equal("2", Ok(Get("api=GetAgentMessageCount&token=" + token)));
            var id = (string)Get("api=GetAgentMessage&HasCheck=0&token=" + token).Json["data"]["rows"][0]["ID"];
            var msg = Get("api=GetAgentMessageDetail&ID=" + id + "&token=" + token);
            Assert.True((string)msg.Json["data"]["Title"] != null, msg.ToString());
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sys_WebMessage where ID=@0 and HasCheck=1 and CheckPerson=@1", int.Parse(id), Dealer));
            Assert.Equal("1", Ok(Get("api=GetAgentMessageCount&token=" + token)));
            Assert.Equal("无法找到消息信息!", (string)Get("api=GetAgentMessageDetail&token=" + token).Json["msg"]);

            Harness.Exec("insert into sms_NoticeType (NoticeType,NoticeName,ParentCode) values ('MC','Cases','MarketingCase')");
            Harness.Exec("insert into sms_Announcement (AnnouncementID,Title,Content,AnnouncementType,NoticeKeyWords,HeadImage,Organize,CreateDate) values "
                + "('A1','Notice','x','Announcement',null,null,'HQ,D1,',now()),('A2','Case','y','MC','T1|T2','../../Upload/a.jpg|b.jpg','D1,',now()),('A3','Hidden','z','MC',null,null,'HQ,',now())");
            Assert.Equal("A1", (string)Get("api=GetAnnouncemenList&token=" + token).Json["data"]["list"].Single()["AnnouncementID"]);
            var cases = Get("api=GetMarketingCaseList&AnnouncementSubType=&token=" + token).Json["data"];
            Assert.Equal("A2|Tip", cases.Single()["AnnouncementID"] + "|" + cases.Single()["NoticeTagslist"].Single()["Text"]);
            Assert.Equal(2, Get("api=GetMarketingCaseDetail&AnnouncementID=A2&token=" + token).Json["data"]["PicUrlList"].Count());
            Assert.Equal("1", Ok(Post("SubimtAnnouncemententry", new { AnnouncementID = "A2", IsUseful = "1", FContent = "good" }, token)));

            Assert.Equal("经纬度数据异常", (string)Post("UpdateLocation", new { Lat = "30" }, token).Json["msg"]);
            Ok(Post("UpdateLocation", new { Lng = "120.1", Lat = "30.2", accuracy = "5", worktype = "1", Type = "1" }, token));
            Assert.Equal("120.1", (string)Get("api=GetQDDKJL&token=" + token).Json["data"]["Info"].Single()["Lng"]);
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Equal("Tester", (string)Get("api=GetResidenceLocation&workerCode=" + Dealer + "&start=" + today + "&end=" + today + "&token=" + token).Json["data"]["workername"]);
            Assert.Equal(Dealer, (string)Get("api=GetLocationNew&workerCode=" + Dealer + "&token=" + token).Json["data"].Single()["WorkerCode"]);
            Assert.Equal("30.2", Harness.Scalar<string>("select Lat from sys_user where UserCode=@0", Dealer));
            Harness.Exec("insert into sys_userOrganizeMapLook (UserCode,OrganizeCode) values (@0,'D1'),(@0,'HQ')", Dealer);
            var onOff = Get("api=GetUserOnOrOffline&searchdate=" + today + "&token=" + token).Json["data"];
            Assert.Equal(Dealer + "|" + Hq, onOff["Item1"].Single()["UserCode"] + "|" + onOff["Item3"].Single()["UserCode"]);
            Assert.Equal("用户2000-01-01未打卡", (string)Get("api=GetResidenceLocation&workerCode=" + Dealer + "&start=2000-01-01&token=" + token).Json["msg"]);
        }
    }
}
