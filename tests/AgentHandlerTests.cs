/*
 * Covers the rest of the agent handler: stock applications from the head office warehouse, cart,
 * pickups and returns, customer and prospect files, service bookings and work orders, messages and
 * announcements, location clock-in, lookups, and image uploads. The constructor seeds a
 * head-office user in HQ and a dealer in D1, whose organize and warehouse each have HQ and WH as
 * parent, and 5 units of one material priced at 10 in WH. Some endpoints identify the caller by
 * the Moblie field or query value, others by a signed-in token. Harness.SignIn is therefore called
 * inside the tests that need one, sometimes once per role. Results are checked through the JSON
 * answer and through direct SQL on the tables each flow writes.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Shares the non-parallel db collection with the other handler tests because all of them reset
    /// and write the same tables.
    /// </summary>
    [Collection("db")]
    public class AgentHandlerTests
    {
        /// <summary>
        /// These codes serve as user code, user id and mobile, so both the Moblie-based and
        /// token-based endpoints resolve to the same users.
        /// </summary>
        const string Hq = "13900001101", Dealer = "13900001102";

        public AgentHandlerTests()
        {
            Harness.Clear("sys_user", "sys_organize", "sys_warehouse", "sys_warehouseOrganizeMap", "sms_material", "wsi_warehouseStock", "psi_AgentShoppingCart",
                "psi_transfersapply", "psi_transfersapplyGoods", "psi_transferOut", "psi_transferOutGoods", "psi_transfer", "psi_transferGoods", "sys_WebMessage",
                "sms_Consumer", "sms_ConsumerAddress", "sms_InterestedConsumer", "app_error_log", "sms_WXRepair", "sms_WXRepairGoods", "Sms_MessageToUser", "sms_WorkOrder", "sys_code",
                "sms_Announcement", "sms_NoticeType", "sms_Announcemententry", "sms_workerLocation", "sys_userOrganizeMapLook", "sms_maintainLog",
                "psi_pickup", "psi_pickupGoods", "psi_recycling", "psi_recyclingGoods", "psi_retailsales", "psi_retailsalesGoods", "sys_addressCode", "sms_DeviceRecord", "gc_InterestedFollow", "gc_RetailsalesFilesEdit",
                "sms_TDSLocation", "sys_Community", "sms_AgentStandard", "sys_userUniversalMap", "sms_materialType");
            // HQ is the parent organize of D1 and WH is the parent warehouse of WD, which is why
            // dealer applications and returns move stock between WD and WH.
            Harness.Exec("insert into sys_user (UserCode,UserId,UserName,OrganizeCode,IsEnable) values (@0,@0,'HQ man','HQ',1),(@1,@1,'Dealer','D1',1)", Hq, Dealer);
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,UperOrganize,IsValidPoint) values ('HQ','Head office','',1),('D1','Dealer one','HQ',1)");
            Harness.Exec("insert into sys_warehouse (WarehouseCode,WarehouseName,ParentCode) values ('WH','HQ store',null),('WD','Dealer store','WH')");
            Harness.Exec("insert into sys_warehouseOrganizeMap (WarehouseCode,OrganizeCode) values ('WH','HQ'),('WD','D1')");
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,SalePrice,Deleted,IsEnable) values ('M1','Filter',10,0,1)");
            // Only WH holds stock at first: 5 units of M1, and M1 sells at 10.
            Harness.Exec("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values ('WH','M1',5)");
        }

        /// <summary>
        /// The token is optional because several endpoints identify the caller from the Moblie
        /// field in the body instead.
        /// </summary>
        static Answer Post(string key, object body, string token = null) =>
            Harness.Post(new AgentHandler(), "api=" + key + (token == null ? "" : "&token=" + token), JObject.FromObject(body).ToString(), "application/json");
        /// <summary>
        /// The query is sent unchanged, so each caller appends its own token where the endpoint
        /// needs one.
        /// </summary>
        static Answer Get(string query) => Harness.Get(new AgentHandler(), query);
        /// <summary>
        /// Reads 0 when the warehouse has no stock row yet, as WD does before a receipt.
        /// </summary>
        static int Stock(string warehouse) => Harness.Scalar<int?>("select StockNum from wsi_warehouseStock where WarehouseCode=@0 and MaterialCode='M1'", warehouse) ?? 0;
        /// <summary>
        /// Strips surrounding double quotes from a value that comes back quoted.
        /// </summary>
        static string JsonOf(string s) => s.Trim('"');
        /// <summary>
        /// Asserts status "1", reporting the whole answer on failure, and returns the data node as
        /// a string.
        /// </summary>
        static string Ok(Answer a) { Assert.True((string)a.Json["status"] == "1", a.ToString()); return (string)a.Json["data"]; }

        [Fact]
        public void DealerBuysStockThroughApplicationAuditShipmentAndReceipt()
        {
            // Applying for 2 of M1 gives TotalMoney 2 × 10 = 20 in wait state, drawn from the
            // parent warehouse WH, and leaves one web message for HQ.
            var bill = Ok(Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "2" } } }));
            Assert.Equal(20m, Harness.Scalar<decimal>("select TotalMoney from psi_transfersapply where BillNo=@0 and AuditState='wait' and OutWarehouse='WH'", bill));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sys_WebMessage where ConsumerID='HQ'"));

            var token = Harness.SignIn(Hq, "HQ");
            // HQ's audit creates a transfer-out bill whose SourceBillNo is the application and
            // whose receiving warehouse is WD.
            Assert.Equal("1", Ok(Get("api=StockCheckInAudit&ispass=1&billno=" + bill + "&reason=ok&token=" + token)));
            var outBill = Harness.Scalar<string>("select BillNo from psi_transferOut where SourceBillNo=@0 and ReceiveWarehouse='WD'", bill);
            // Sending the shipment takes the 2 units out of WH (5 − 2 = 3) and stores the
            // logistics number.
            Assert.Equal("1", Ok(Post("StockSendAudit", new { billno = outBill, logisticscompany = "SF", logisticsbillno = "SF1" }, token)));
            Assert.Equal(3, Stock("WH"));
            Assert.Equal("SF1", Harness.Scalar<string>("select LogisticsBillNo from psi_transferOut where BillNo=@0", outBill));

            // The dealer's confirmation puts the 2 units into WD and marks the transfer as passed.
            token = Harness.SignIn(Dealer, "D1");
            Ok(Get("api=StockCheckInConfirm&ispass=1&billno=" + outBill + "&token=" + token));
            Assert.Equal(2, Stock("WD"));
            Assert.Equal("passed", Harness.Scalar<string>("select ApproveState from psi_transfer where SourceBillNo=@0", outBill));
        }

        [Fact]
        public void DealerFillsCartFromParentStockAndApplies()
        {
            // The cart call returns "0" as data. ShoppingCartNum then counts 1 cart line rather
            // than the quantity of 3.
            Assert.Equal("0", Ok(Post("SubmitAgentShoppingCart", new { Moblie = Dealer, type = "1", warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "3" } } })));
            var page = Get("api=GetParentWarehouseMaterial&Type=1&Moblie=" + Dealer).Json["data"];
            Assert.Equal("M1|5|1", page["data"]["rows"].Single()["MaterialCode"] + "|" + page["data"]["rows"][0]["StockNum"] + "|" + page["ShoppingCartNum"]);
            Assert.Equal("3.00", (string)Get("api=GetAgentShoppingCart&type=1&warehouseType=1&Moblie=" + Dealer).Json["data"].Single()["Num"]);
            // Applying for the carted item empties the cart, and the goods money is 3 × 10 =
            // 30.00.
            var bill = Ok(Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "3" } } }));
            Assert.Empty(Get("api=GetAgentShoppingCart&type=1&warehouseType=1&Moblie=" + Dealer).Json["data"]);
            Assert.Equal(bill, (string)Get("api=GetAgentAllTransfers&Moblie=" + Dealer).Json["data"]["rows"].Single()["BillNo"]);
            var detail = Get("api=GetAgentTransfersDetail&BillNo=" + bill + "&Moblie=" + Dealer).Json["data"]["Detail"];
            Assert.Equal("30.00|wait", detail["goods"].Single()["Money"] + "|" + detail["bill"]["AuditState"]);
            // Without a BillNo the detail endpoint answers with the not-found message.
            Assert.Equal("单据不存在!", (string)Get("api=GetAgentTransfersDetail&Moblie=" + Dealer).Json["msg"]);
        }

        [Fact]
        public void StockRulesRefuseEmptyListsAndRepeatedAudits()
        {
            // An empty material list is refused with the material-error message.
            var empty = Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new object[0] });
            Assert.Equal("提交物料信息异常!", (string)empty.Json["msg"]);
            // This call also has an empty list yet gets the unknown-account message, so the
            // account is checked before the materials.
            Assert.Equal("账号不存在，请联系管理员!", (string)Post("SubmitTransfersapply", new { Moblie = "nobody", materials = new object[0] }).Json["msg"]);
            var bill = Ok(Post("SubmitTransfersapply", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "1" } } }));
            var token = Harness.SignIn(Hq, "HQ");
            Ok(Get("api=StockCheckInAudit&ispass=1&billno=" + bill + "&token=" + token));
            // A second audit of the same application answers status 0, and still only one
            // transfer-out bill exists.
            Assert.Equal("0", (string)Get("api=StockCheckInAudit&ispass=1&billno=" + bill + "&token=" + token).Json["status"]);
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from psi_transferOut"));
        }

        [Fact]
        public void SellerAddsCustomerOnceAndProspectGoesToBothTables()
        {
            var token = Harness.SignIn(Dealer, "D1");
            var body = new { Name = "Wang", Mobile = "13700000001", DetailAddress = "Road 1" };
            // The customer and an address are stored together, and the address carries
            // TransferState 1574 and the seller as BusinessMan.
            Assert.Equal("1", Ok(Post("CreateCustomerBySeller", body, token)));
            Assert.Equal("1574", Harness.Scalar<string>("select B.TransferState from sms_Consumer A join sms_ConsumerAddress B on B.ConsumerID=A.ConsumerID where A.Mobile='13700000001' and A.Organize='D1' and B.BusinessMan=@0", Dealer));
            // The same mobile cannot be added twice, and a missing name is refused before anything
            // else.
            Assert.Equal("该手机号的客户已存在!", (string)Post("CreateCustomerBySeller", body, token).Json["msg"]);
            Assert.Equal("联系人姓名不能为空!", (string)Post("CreateCustomerBySeller", new { Mobile = "1" }, token).Json["msg"]);
            // The prospect is written to sms_InterestedConsumer for D1, and its ConsumerID is then
            // read back from the prospect list's KHItem.
            Ok(Post("CreateInterestedCustomerBySeller", new { Name = "Li", Mobile = "13700000002" }, token));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_InterestedConsumer where Mobile='13700000002' and Organize='D1'"));
            var cid = (string)Get("api=GetAgentInterestedConsumer&token=" + token).Json["data"]["rows"].Single()["KHItem"]["ConsumerID"];
            // The follow-up record is stamped with the signed-in dealer as OperaterCode, and its
            // NextRemark shows up in the prospect detail.
            Assert.Equal("1", Ok(Post("CreateInterestedFollow", new { ConsumerID = cid, NowRemark = "called", NextRemark = "visit", NowFollowDate = "2024-05-01", NextFollowDate = "2024-05-08", InterestedDegree = "A" }, token)));
            Assert.Equal(Dealer, Harness.Scalar<string>("select OperaterCode from gc_InterestedFollow where InterestedConsumerID=@0", cid));
            var prospect = Get("api=GetDetailInterestedConsumer&ConsumerID=" + cid + "&token=" + token).Json["data"];
            Assert.Equal("Li|visit", prospect["Detail"]["Name"] + "|" + prospect["CustomerFollow"].Single()["NextRemark"]);
            // GetAgentConsumer lists exactly one customer, and its detail shows the single address
            // given at creation.
            var customer = (string)Get("api=GetAgentConsumer&token=" + token).Json["data"]["item"].Single()["item"]["ConsumerID"];
            Assert.Equal("Road 1", (string)Get("api=GetDetailConsumer&ConsumerID=" + customer + "&token=" + token).Json["data"]["Addresses"].Single()["DetailAddress"]);
            // The maintenance log comes back with ReviewStatus 619 and the address text joined in,
            // and CreatePersonName holds the dealer's user name.
            Assert.Equal("1", Ok(Post("AddConsumerMaintain", new { ConsumerID = customer, ConsumerAddressID = "1", Content = "filter check", NextMaintainTime = "2030-01-01" }, token)));
            var log = Get("api=GetConsumerMaintainDetail&ID=" + Harness.Scalar<int>("select ID from sms_maintainLog where ConsumerID=@0", customer) + "&token=" + token).Json["data"]["maintainDetail"];
            Assert.Equal("filter check|619|Road 1", log["Content"] + "|" + log["ReviewStatus"] + "|" + log["DetailAddress"]);
            Assert.Equal("Dealer", Harness.Scalar<string>("select CreatePersonName from sms_maintainLog where ConsumerID=@0", customer));
            // Omitting ConsumerID on the prospect detail is refused with a message.
            Assert.Equal("意向客户编码不能为空!", (string)Get("api=GetDetailInterestedConsumer&token=" + token).Json["msg"]);
        }

        [Fact]
        public void DealerBooksServiceAndTracksWorkOrders()
        {
            // The booking needs no token: type az, the model with a trailing comma and the
            // installer code are given here, and the organize comes from the sales man's mobile.
            var booking = new { Mobile = "13700000003", ContactMobile = "13700000004", consumerName = "Zhao", SaleManMobile = Dealer, SaleManName = "Dealer",
                BuyDate = "2024-05-01 10:00", Type = "az", Address = "Road 3", AddressArea = "110101", Model = "RO-1,", Remark = "new house", InstallMan = "L1", materials = new[] { new { GoodNo = "M1", Num = 2 } } };
            var repair = JsonOf(Ok(Post("SubmitRepairSaleMan", booking)));
            // The stored row has Type 116 with its type name, the model without the trailing
            // comma, organize D1 and worker L1.
            Assert.Equal("116|安装|13700000004|RO-1|D1|L1", Harness.Scalar<string>("select concat(Type,'|',TypeName,'|',ContactMobile,'|',Model,'|',Organize,'|',WorkerCode) from sms_WXRepair where RepairOrder=@0", repair));
            // One user message of type 120 is linked to the new repair order.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from Sms_MessageToUser where WorkOrderID=@0 and MessageType='120'", repair));
            // The goods row keeps the install count of 2 and joins to the material name.
            Assert.Equal("Filter|2", Harness.Scalar<string>("select concat(B.MaterialName,'|',A.InstallNum) from sms_WXRepairGoods A left join sms_material B on A.GoodNo=B.MaterialCode join sms_WXRepair R on R.ID=A.WXRepairID where R.RepairOrder=@0", repair));
            var token = Harness.SignIn(Dealer, "D1");
            var list = Get("api=GetAgentRepairList&token=" + token).Json["data"];
            Assert.Equal(repair, (string)list["list"][0]["RepairOrder"]);

            // W1 belongs to the dealer's D1 and W2 to D9, which lets the list and detail checks
            // show that only the caller's organize is returned.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Organize) values ('C1','Zhao','13700000003','D1'),('C2','Qian','13700000005','D9')");
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value) values ('116','ServiceType','安装','116'),('S1','WorkOrderStatus','Open','S1')");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,ServicePoint,ServiceType,Status,CreateDate,RepairType,RebackStatus,ServiceCategory) values ('W1','C1','D1','116','S1',now(),'R1','B1','I1'),('W2','C2','D9','116','S1',now(),'R1','B1','I1')");
            // All four filters match W1 and not W2; changing any single filter to a value no order
            // has gives an empty list.
            var orders = Get("api=GetWorkOrderList&Status=S1&Type=R1&BackStates=B1&industryType=I1&token=" + token).Json["data"];
            Assert.Equal("W1", (string)orders["rows"].Single()["ServiceNumber"]);
            Assert.All(new[] { "Type=R9", "BackStates=B9", "industryType=I9" }, f => Assert.Empty(Get("api=GetWorkOrderList&" + f + "&token=" + token).Json["data"]["rows"]));
            var detail = Get("api=GetWorkOrderDetail&ServiceNumber=W1&token=" + token).Json["data"];
            Assert.Equal("安装|Zhao", detail["ServiceTypeName"] + "|" + detail["Name"]);
            Assert.Equal(JTokenType.Null, Get("api=GetWorkOrderDetail&ServiceNumber=W2&token=" + token).Json["data"].Type); // another organize's

            // The user D100 is signed in before its user row is inserted.
            token = Harness.SignIn("13900001103", "D100");
            Harness.Exec("insert into sys_user (UserCode,UserName,OrganizeCode,IsEnable) values ('13900001103','Boss','D100',1)");
            // Of the two active workers only L1 is a station leader, and the installer list offers
            // just L1.
            Harness.Exec("insert into sms_worker (WorkerCode,WorkerName,OrganizeName,IsStationLeader,UseStatus) values ('L1','Leader','D10001',1,1),('L2','Helper','D10001',0,1)");
            Assert.Equal("L1", (string)Get("api=GetInstallMan&token=" + token).Json["data"].Single()["value"]);
        }

        [Fact]
        public void ServiceBookingRules()
        {
            // Without BuyDate the booking is refused with the visit-time message.
            Assert.Equal("请选择上门时间后在进行填写", (string)Post("SubmitRepairSaleMan", new { Mobile = "1", Type = "az" }).Json["msg"]);
            // With a BuyDate but no Type it fails with the generic message, and neither refusal
            // stores a repair row.
            Assert.Equal("操作失败", (string)Post("SubmitRepairSaleMan", new { Mobile = "1", BuyDate = "2024-05-01" }).Json["msg"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_WXRepair"));
            // A token for an organize with no sys_organize row is refused with the organize-error
            // message.
            Assert.Equal("机构信息有误!", (string)Get("api=GetWorkOrderList&token=" + Harness.SignIn("nobody", "X")).Json["msg"]);
        }

        [Fact]
        public void DealerReadsMessagesAnnouncementsAndCasesAndClocksIn()
        {
            var token = Harness.SignIn(Dealer, "D1");
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value) values ('AM1','AgentMessageType','Stock','1'),('T1','NoticeTags','Tip','T1')");
            // Two unread messages belong to D1 and one to HQ, so the dealer's unread count starts
            // at 2.
            Harness.Exec("insert into sys_WebMessage (Title,OrderType,ConsumerID,HasCheck,CreateDate) values ('a','1','D1',0,now()),('b','1','D1',0,now()),('c','1','HQ',0,now())");
            Assert.Equal("2", Ok(Get("api=GetAgentMessageCount&token=" + token)));
            var id = (string)Get("api=GetAgentMessage&HasCheck=0&token=" + token).Json["data"]["rows"][0]["ID"];
            // Opening a message marks it HasCheck=1 with the dealer as CheckPerson, so the unread
            // count drops to 1.
            var msg = Get("api=GetAgentMessageDetail&ID=" + id + "&token=" + token);
            Assert.True((string)msg.Json["data"]["Title"] != null, msg.ToString());
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sys_WebMessage where ID=@0 and HasCheck=1 and CheckPerson=@1", int.Parse(id), Dealer));
            Assert.Equal("1", Ok(Get("api=GetAgentMessageCount&token=" + token)));
            // Without an ID the message detail is refused.
            Assert.Equal("无法找到消息信息!", (string)Get("api=GetAgentMessageDetail&token=" + token).Json["msg"]);

            // Type MC is a marketing-case type because its ParentCode is MarketingCase.
            Harness.Exec("insert into sms_NoticeType (NoticeType,NoticeName,ParentCode) values ('MC','Cases','MarketingCase')");
            // Organize is a comma-separated list: A1 and A2 are visible to D1, while A3 lists only
            // HQ and stays hidden.
            Harness.Exec("insert into sms_Announcement (AnnouncementID,Title,Content,AnnouncementType,NoticeKeyWords,HeadImage,Organize,CreateDate) values "
                + "('A1','Notice','x','Announcement',null,null,'HQ,D1,',now()),('A2','Case','y','MC','T1|T2','../../Upload/a.jpg|b.jpg','D1,',now()),('A3','Hidden','z','MC',null,null,'HQ,',now())");
            // Only A1 is a plain announcement, so the announcement list holds A1 alone.
            Assert.Equal("A1", (string)Get("api=GetAnnouncemenList&token=" + token).Json["data"]["list"].Single()["AnnouncementID"]);
            var cases = Get("api=GetMarketingCaseList&AnnouncementSubType=&token=" + token).Json["data"];
            // A2 has tags T1|T2, but only T1 exists in sys_code, so one tag with its text is
            // returned.
            Assert.Equal("A2|Tip", cases.Single()["AnnouncementID"] + "|" + cases.Single()["NoticeTagslist"].Single()["Text"]);
            // The pipe-separated HeadImage of A2 yields two picture URLs.
            Assert.Equal(2, Get("api=GetMarketingCaseDetail&AnnouncementID=A2&token=" + token).Json["data"]["PicUrlList"].Count());
            Assert.Equal("1", Ok(Post("SubimtAnnouncemententry", new { AnnouncementID = "A2", IsUseful = "1", FContent = "good" }, token)));

            // A location without Lng is refused.
            Assert.Equal("经纬度数据异常", (string)Post("UpdateLocation", new { Lat = "30" }, token).Json["msg"]);
            // The clock-in is stored, appears in GetQDDKJL with its Lng, and also updates the
            // user's Lat to 30.2.
            Ok(Post("UpdateLocation", new { Lng = "120.1", Lat = "30.2", accuracy = "5", worktype = "1", Type = "1" }, token));
            Assert.Equal("120.1", (string)Get("api=GetQDDKJL&token=" + token).Json["data"]["Info"].Single()["Lng"]);
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Equal("Tester", (string)Get("api=GetResidenceLocation&workerCode=" + Dealer + "&start=" + today + "&end=" + today + "&token=" + token).Json["data"]["workername"]);
            Assert.Equal(Dealer, (string)Get("api=GetLocationNew&workerCode=" + Dealer + "&token=" + token).Json["data"].Single()["WorkerCode"]);
            // Before any organize-view mapping, asking for the HQ user's locations or residence is
            // refused with the no-access message.
            Assert.Equal("该号码无权限访问，请联系平台核实", (string)Get("api=GetLocationNew&workerCode=" + Hq + "&token=" + token).Json["msg"]);
            Assert.Equal("该号码无权限访问，请联系平台核实", (string)Get("api=GetResidenceLocation&workerCode=" + Hq + "&start=" + today + "&token=" + token).Json["msg"]);
            Assert.Equal("30.2", Harness.Scalar<string>("select Lat from sys_user where UserCode=@0", Dealer));
            // With D1 and HQ mapped for the dealer, GetUserOnOrOffline puts the dealer, who
            // clocked in today, in Item1 and the HQ user in Item3.
            Harness.Exec("insert into sys_userOrganizeMapLook (UserCode,OrganizeCode) values (@0,'D1'),(@0,'HQ')", Dealer);
            var onOff = Get("api=GetUserOnOrOffline&searchdate=" + today + "&token=" + token).Json["data"];
            Assert.Equal(Dealer + "|" + Hq, onOff["Item1"].Single()["UserCode"] + "|" + onOff["Item3"].Single()["UserCode"]);
            // After the mapping, the HQ user's locations are an empty list rather than a refusal.
            Assert.Empty(Get("api=GetLocationNew&workerCode=" + Hq + "&token=" + token).Json["data"]);
            // A date with no clock-in is refused with a message that contains that date.
            Assert.Equal("用户2000-01-01未打卡", (string)Get("api=GetResidenceLocation&workerCode=" + Dealer + "&start=2000-01-01&token=" + token).Json["msg"]);
        }

        [Fact]
        public void DealerPicksUpAndReturnsStockAndHqAuditsTheReturn()
        {
            // A pickup of 2 at 10 totals 20.00 and keeps the MobilePerson given.
            var pickup = Ok(Post("SubmitPickup", new { Moblie = Dealer, remark = "r", MobilePerson = "Li", materials = new[] { new { GoodNo = "M1", Num = "2" } } }));
            Assert.Equal(pickup, (string)Get("api=GetAgentPickupBills&Moblie=" + Dealer).Json["data"]["rows"].Single()["BillNo"]);
            var bill = Get("api=GetAgentPickupDetail&BillNo=" + pickup + "&Moblie=" + Dealer).Json["data"]["Retailsales"]["bill"];
            Assert.Equal("20.00|Li", bill["TotalMoney"] + "|" + bill["MobilePerson"]);
            // WD gets 4 units here so that the return of 1 leaves 4 − 1 = 3 in WD and makes WH 5 +
            // 1 = 6.
            Harness.Exec("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values ('WD','M1',4)");
            var back = Ok(Post("SubmitRecycling", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "1" } } }));
            // Submitting a return leaves one HQ message whose Url contains the return bill number,
            // and HQ sees the bill in its branch return list.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sys_WebMessage where ConsumerID='HQ' and Url like @0", "%" + back + "%"));
            Assert.Equal(back, (string)Get("api=GetAgentBranchReturnedBills&Moblie=" + Hq).Json["data"]["rows"].Single()["BillNo"]);
            var token = Harness.SignIn(Hq, "HQ");
            Assert.Equal("1", Ok(Get("api=RecyclingAudit&ispass=1&billno=" + back + "&reason=ok&token=" + token)));
            Assert.Equal("3|6", Stock("WD") + "|" + Stock("WH"));
            // The audited return's detail lists two process steps.
            Assert.Equal(2, Get("api=GetAgentReturnsDetail&BillNo=" + back + "&Moblie=" + Dealer).Json["data"]["Processlist"].Count());
            // An audited return can no longer be cancelled (status -1), while an unaudited one
            // can, leaving one cancelled and one passed return.
            Assert.Equal("-1", (string)Post("CancelRecycling", new { Moblie = Dealer, BillNo = back }).Json["status"]);
            var other = Ok(Post("SubmitRecycling", new { Moblie = Dealer, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "1" } } }));
            Ok(Post("CancelRecycling", new { Moblie = Dealer, BillNo = other }));
            Assert.Equal("cancel|passed", string.Join("|", Get("api=GetAgentReturnedBills&Moblie=" + Dealer).Json["data"]["rows"].Select(r => (string)r["AuditState"]).OrderBy(x => x)));
            // An audit by a token whose organize does not exist fails with the generic message.
            Assert.Equal("操作失败", (string)Get("api=RecyclingAudit&ispass=1&billno=" + back + "&token=" + Harness.SignIn("nobody", "X")).Json["msg"]);
        }

        [Fact]
        public void DealerListsStockBillsCataloguesAndCart()
        {
            // These bills are inserted directly: an application from WD to WH in wait state and a
            // retail bill with one goods line.
            Harness.Exec("insert into psi_transfersapply (BillNo,ApplyType,Warehouse,OutWarehouse,TransfersapplyPerson,AuditState,CreateDate) values ('SQ1','FirstStock','WD','WH',@0,'wait',now())", Dealer);
            Harness.Exec("insert into psi_retailsales (BillNo,Warehouse,AuditState,CreatePerson,CreateDate) values ('LS1','WD','wait',@0,now())", Dealer);
            Harness.Exec("insert into psi_retailsalesGoods (BillNo,GoodNo,Num,Price,Money) values ('LS1','M1',1,10,10)");
            Harness.Exec("update sys_user set MicroOpenid='OP1' where UserCode=@0", Dealer);
            Assert.Equal("SQ1", (string)Get("api=GetAgentBranchTransfers&billType=wait&Moblie=" + Hq).Json["data"]["rows"].Single()["BillNo"]);
            // The check-transfer detail is found through the dealer's MicroOpenid alone, without a
            // mobile or token.
            Assert.Equal("SQ1", (string)Get("api=GetAgentCheckTransfersDetail&MicroOpenid=OP1").Json["data"]["bill"]["BillNo"]);
            Assert.Equal("LS1", (string)Get("api=GetAgentRetailsalesBills&Name=LS&Moblie=" + Dealer).Json["data"]["rows"].Single()["BillNo"]);
            Assert.Equal("Filter", (string)Get("api=GetAgentRetailsalesDetail&BillNo=LS1&Moblie=" + Dealer).Json["data"]["Retailsales"]["goods"][0]["MaterialName"]);
            // Without a BillNo the pickup detail answers with the not-found message.
            Assert.Equal("单据不存在!", (string)Get("api=GetAgentPickupDetail&Moblie=" + Dealer).Json["msg"]);

            // The disabled courier X, the brand B2 and the child equipment type E2 are seeded so
            // that each lookup below returns exactly one value.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value,IsEnable,Seq,ParentCode) values ('SF','CourierCompany','SF','SF',1,1,null),('X','CourierCompany','off','X',0,2,null),"
                + "('R1','StockBackReason','Broken','1',1,1,null),('B1','UsedBrand','A','B1',1,1,null),('B2','UsedBrand','配件B','B2',1,2,null),('E1','EquipmentType','RO','E1',1,1,''),('E2','EquipmentType','Small','E2',1,2,'E1')");
            Assert.Equal("SF|1|B1|E1", string.Join("|", new[] { "ExpressCompany", "StockBackReason", "GetBrandList", "GetEquipmentList" }.Select(k => (string)Get("api=" + k).Json["data"].Single()["value"])));
            // The buying price of 0.8 for level L1 is returned together with the parent
            // warehouse's stock of 5.
            Harness.Exec("insert into sms_AgentStandard (GUID,OrganizeLevel,BuyingPrice) values ('G1','L1',0.8)");
            var stone = Get("api=GetAgentStone&UpOrganizeCode=HQ&level=L1").Json["data"];
            Assert.Equal("0.80|5", stone["Price"] + "|" + stone["dt"]["rows"].Single()["StockNum"]);
            // An upper organize with no warehouse is refused.
            Assert.Equal("上级申领仓库不存在，请联系管理员!", (string)Get("api=GetAgentStone&UpOrganizeCode=D9").Json["msg"]);
            Harness.Exec("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values ('WD','M1',4)");
            Assert.Equal("4", (string)Get("api=GetAgentWarehouseStock&Moblie=" + Dealer).Json["data"]["rows"].Single()["StockNum"]);
            // With 4 units in WD and one cart line, the warehouse page reports stock 4 and a cart
            // count of 1.
            Ok(Post("SubmitAgentShoppingCart", new { Moblie = Dealer, type = "1", warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "3" } } }));
            var page = Get("api=GetWarehouseMaterial&Moblie=" + Dealer).Json["data"];
            Assert.Equal("4|1", page["data"]["rows"][0]["StockNum"] + "|" + page["ShoppingCartNum"]);
            var id = Harness.Scalar<int>("select ID from psi_AgentShoppingCart");
            // The cart line can be deleted once; deleting the same ID again fails.
            Ok(Post("DeleteAgentShoppingCart", new { Moblie = Dealer, ID = id }));
            Assert.Equal("删除失败!", (string)Post("DeleteAgentShoppingCart", new { Moblie = Dealer, ID = id }).Json["msg"]);
        }

        [Fact]
        public void CustomerFileIsKeptByMobileAndAddress()
        {
            var token = Harness.SignIn(Dealer, "D1");
            // These are the three address-code levels that the posted address resolves to.
            Harness.Exec("insert into sys_addressCode (id,name,pid) values ('11','北京市','0'),('1101','北京市','11'),('110105','朝阳区','1101')");
            var body = new { name = "Wu", mobile = "13700000009", detailaddress = "Road 9", address = "北京市-市辖区-朝阳区", InterestedDegree = "A" };
            Assert.Equal("1", Ok(Post("CreateCustomer", body, token)));
            var id = Harness.Scalar<string>("select ConsumerID from sms_Consumer where Mobile='13700000009' and Organize='D1' and InterestedDegree='A'");
            // The stored address starts with the names of codes 11, 1101 and 110105, not with the
            // middle part of the posted address, and Town keeps the lowest code.
            Assert.Equal("北京市北京市朝阳区Road 9|110105", Harness.Scalar<string>("select concat(DetailAddress,'|',Town) from sms_ConsumerAddress where ConsumerID=@0", id));
            // Posting the same mobile with another address adds a second address to the same
            // consumer rather than a new consumer, and the edit then renames it, giving "Wu2|2".
            Ok(Post("CreateCustomer", new { name = "Wu", mobile = "13700000009", detailaddress = "Road 10", address = body.address }, token));
            Ok(Post("EditCustomer", new { consumerID = id, name = "Wu2", detailaddress = "Road 9", address = body.address }, token));
            Assert.Equal("Wu2|2", Harness.Scalar<string>("select concat(Name,'|',(select count(*) from sms_ConsumerAddress where ConsumerID=@0)) from sms_Consumer where ConsumerID=@0", id));
            Assert.Equal("Wu2", (string)Get("api=GetConsumerByCode&ConsumerID=" + id + "&token=" + token).Json["data"]["conSumerList"]["Name"]);
            // A consumer of another organize is refused by GetConsumerByCode, an unknown ID is
            // refused by EditCustomer, and an empty address is refused by CreateCustomer.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Organize,Deleted) values ('KH9','Other','D9',0)");
            Assert.Equal("客户档案信息错误!", (string)Get("api=GetConsumerByCode&ConsumerID=KH9&token=" + token).Json["msg"]);
            Assert.Equal("客户档案信息错误!", (string)Post("EditCustomer", new { consumerID = "none", name = "x", detailaddress = "", address = body.address }, token).Json["msg"]);
            Assert.Equal("地址信息不能为空!", (string)Post("CreateCustomer", new { name = "x", mobile = "1", detailaddress = "", address = "" }, token).Json["msg"]);

            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ProductCode,Organize,CreateDate) values ('DV1','M1','D1',now())");
            // Editing a device's customer info creates a consumer and address for device DV1, and
            // a keyword search finds it by name.
            Ok(Post("EditDeviceCustomerInfo", new { name = "Dev", mobile = "13700000041", deviceno = "DV1", detailaddress = "Dv rd", address = body.address }, token));
            var device = Get("api=MyDeviceListByNet&keywords=Dev&token=" + token).Json["data"]["list"].Single();
            Assert.Equal("北京市北京市朝阳区Dv rd", Harness.Scalar<string>("select DetailAddress from sms_ConsumerAddress where ID=@0", (int)device["ConsumerAddressID"]));
            // The created customer's file lists the device in LoginDeviceObj.
            var file = Get("api=GetConsumerByCode&ConsumerID=" + device["ConsumerID"] + "&token=" + token).Json["data"];
            Assert.Equal("Dev|DV1", file["conSumerList"]["Name"] + "|" + file["LoginDeviceObj"].Single()["DeviceNo"]);
        }

        [Fact]
        public void SellerMovesProspectsAndDepositsOnWithTheirRules()
        {
            var token = Harness.SignIn(Dealer, "D1");
            // The first registration answers "1"; a repeat with the same mobile answers data "0"
            // with the duplicate message.
            Assert.Equal("1", Ok(Post("CreateInterestedCustomerBySellerFirst", new { Name = "Fa", Mobile = "13700000021" }, token)));
            var again = Post("CreateInterestedCustomerBySellerFirst", new { Name = "Fa", Mobile = "13700000021" }, token).Json;
            Assert.Equal("0|该手机号的客户已存在!", again["data"] + "|" + again["msg"]);
            // The deposit customer is then the only one in the deposit list, with total 1.
            Ok(Post("CreateDepositCustomerBySeller", new { Name = "De", Mobile = "13700000022", DetailAddress = "Dep rd" }, token));
            string Id(string mobile) => Harness.Scalar<string>("select ConsumerID from sms_Consumer where Mobile=@0", mobile);
            var deposit = Get("api=GetAgentDepositConsumer&token=" + token).Json["data"];
            Assert.Equal("订金客户|1", deposit["Consumers"].Single()["consumer"]["TransferStateRemark"] + "|" + deposit["total"]);
            string prospect = Id("13700000021"), payer = Id("13700000022");
            string Edit(object b) => (string)Post("EditInterestedCustomerBySeller", b, token).Json["msg"];
            // Neither the mobile nor the second phone of a prospect may match an existing
            // customer's number, and each field has its own message.
            Assert.Equal("联系电话1客户已在客户档案信息里!", Edit(new { ConsumerID = prospect, Name = "Fa", Mobile = "13700000022" }));
            Assert.Equal("联系电话2客户已在客户档案信息里!", Edit(new { ConsumerID = prospect, Name = "Fa", Mobile = "13700000021", Tel = "13700000022" }));
            Assert.Equal("操作成功!", Edit(new { ConsumerID = prospect, Name = "Fa2", Mobile = "13700000021", InterestedDegree = "B" }));
            Assert.Equal("Fa2", Harness.Scalar<string>("select Name from sms_InterestedConsumer where ConsumerID=@0", prospect));
            // Saving TransferState 1574 keeps the earlier and new states in TransferOldState as
            // "1577,1574", after which the deposit rate reads 100.00 %.
            Ok(Post("EditCustomerBySeller", new { ConsumerID = payer, Name = "De2", Mobile = "13700000022", TransferState = "1574" }, token));
            Assert.Equal("1574|1577,1574", Harness.Scalar<string>("select concat(TransferState,'|',TransferOldState) from sms_ConsumerAddress where ConsumerID=@0", payer));
            Assert.Equal("100.00 %", (string)Get("api=GetAgentDepositConsumer&token=" + token).Json["data"]["rate"]);
            // A consumer already in the customer file cannot be edited as a prospect.
            Assert.Equal("该意向客户登记已转客户档案里", Edit(new { ConsumerID = payer, Name = "X", Mobile = "13700000099" }));
            Assert.Equal("操作失败!", (string)Post("EditCustomerBySeller", new { ConsumerID = "none", Name = "X", Mobile = "1" }, token).Json["msg"]);
            // The prospect has an address row, whose ID the follow-up is recorded against.
            var address = Harness.Scalar<int>("select ID from sms_ConsumerAddress where ConsumerID=@0", prospect);
            var follow = new { ConsumerID = prospect, ConsumerAddressID = address.ToString(), NowRemark = "n", NextRemark = "x", NowFollowDate = "2024-05-01", NextFollowDate = "2024-05-09", InterestedDegree = "A" };
            // The follow-up sets the consumer's InterestedDegree to A and stores its NextRemark;
            // the same body with an empty ConsumerID is refused.
            Ok(Post("CreateConsumerFollow", follow, token));
            Assert.Equal("A|x", Harness.Scalar<string>("select concat(C.InterestedDegree,'|',F.NextRemark) from gc_InterestedFollow F join sms_Consumer C on C.ConsumerID=F.ConsumerID where F.ConsumerAddressID=@0", address));
            Assert.Equal("客户档案信息错误!", (string)Post("CreateConsumerFollow", new { follow.ConsumerAddressID, follow.NowRemark, follow.NextRemark, follow.NowFollowDate, follow.NextFollowDate, follow.InterestedDegree, ConsumerID = "" }, token).Json["msg"]);
        }

        [Fact]
        public void DealerKeepsHousePlansMaintenanceAndLookups()
        {
            var token = Harness.SignIn(Dealer, "D1");
            // The consumer's UserAttribute UA1 is mapped to the dealer further down, which makes
            // this consumer's maintenance visible.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Organize,UserAttribute,Deleted) values ('C1','Zhao','13700000031','D1','UA1',0)");
            Harness.Exec("insert into sms_ConsumerAddress (ConsumerID,DetailAddress,Organize,BusinessMan) values ('C1','Road 1','D1',@0)", Dealer);
            var address = Harness.Scalar<int>("select ID from sms_ConsumerAddress where ConsumerID='C1'");
            // A house plan needs a PicUrl, and the plan list shows the uploader's name with the
            // file path.
            Ok(Post("AddHousePic", new { ConsumerID = "C1", ConsumerAddressId = address.ToString(), PicUrl = "/Upload/h.png" }, token));
            Assert.Equal("请上传户型图纸!", (string)Post("AddHousePic", new { ConsumerID = "C1", ConsumerAddressId = "1" }, token).Json["msg"]);
            string Plans() => string.Join(",", Get("api=GetPlanFilesByConsumerAddressId&FileSource=1&ConsumerAddressId=" + address + "&token=" + token).Json["data"]["PlanList"].Select(p => p["CreatePersonName"] + "@" + p["PicUrl"]));
            Assert.Equal("Dealer@/Upload/h.png", Plans());
            // The ID is appended to the api key, so it reaches the handler as a query value while
            // the body stays empty.
            Ok(Post("DeleteHousePic&ID=" + Harness.Scalar<int>("select id from gc_RetailsalesFilesEdit"), new { }, token));
            Assert.Equal("", Plans());

            Harness.Exec("insert into sys_userUniversalMap (UserCode,Code,Type) values (@0,'UA1','CustomerAttribute')", Dealer);
            // Both logs are for C1, but only the one whose NextMaintainTime has passed is listed.
            Harness.Exec("insert into sms_maintainLog (ConsumerID,ConsumerAddressID,IndustryType,Content,ReviewStatus,NextMaintainTime) values ('C1',@0,'W1','due','621','2024-01-01'),('C1',@0,'W1','later','621','2999-01-01')", address);
            Assert.Equal("due", (string)Get("api=GetConsumerMaintain&token=" + token).Json["data"]["rows"].Single()["row"]["Content"]);

            // The two address codes differ only in ParentCode, and only CA2 lands in the chiba
            // list.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,ParentCode,IsEnable) values ('CA1','CustomerAddress','Local','494358',1),('CA2','CustomerAddress','Chiba','494360',1)");
            Assert.Equal("Chiba", (string)Get("api=GetConsumerAdderss&token=" + token).Json["data"]["chiba"].Single()["Text"]);
            Harness.Exec("insert into sys_Community (CommunityName,CommunityCode) values ('Sunny Garden','SG'),('Moon','M')");
            // The community search matches on part of the name, so Sun finds only Sunny Garden.
            Assert.Equal("SG", (string)Get("api=GetCommunity&community=Sun&token=" + token).Json["data"].Single()["CommunityCode"]);
            Harness.Exec("insert into sms_materialType (MaterialType,MaterialTypeName) values ('W1','Water')");
            // Industry categories come from material types and need no token.
            Assert.Equal("Water", (string)Get("api=GetIndustryCategories").Json["data"]["MaterialTypeList"].Single()["text"]);
            Assert.Empty(Get("api=GetDesignerList&token=" + token).Json["data"]);

            // The town lookup returns T1 with its quality text. The coordinate lookup expects T2
            // (TDS 160), the point nearer the given position, before T1 (40). An unknown town
            // yields "0".
            Harness.Exec("insert into sms_TDSLocation (TDSNo,TDS,Lng,Lat,Town,DetailAddress,UpdateDate) values ('T1',40,'116.40','39.90','110105','A',now()),('T2',160,'121.47','31.23','310101','B',now())");
            Assert.Equal("水质良好", (string)Get("api=GetTownTDS&TownCode=110105").Json["data"].Single()["Good"]);
            Assert.Equal("160,40", string.Join(",", Get("api=GetTownTDS&Lng=121.4&Lat=31.2").Json["data"].Select(r => (string)r["TDS"])));
            Assert.Equal("0", (string)Get("api=GetTownTDS&TownCode=999").Json["data"]);
            // A remark with double quotes must come back intact.
            Harness.Exec("insert into sms_TDSLocation (TDSNo,TDS,Lng,Lat,Town,Remark,UpdateDate) values ('T3',60,'116.41','39.91','110106','tap \"A\"',now())");
            Assert.Equal("tap \"A\"", (string)Get("api=GetTownTDS&TownCode=110106").Json["data"].Single()["Remark"]);
        }

        [Fact]
        public void UploadsAreStoredUnderTheirFolders()
        {
            var token = Harness.SignIn(Dealer, "D1");
            // Posts a four-byte body labelled image/png as multipart form data and returns the
            // data value, or the message when data is null.
            string Upload(string query)
            {
                var form = new System.Net.Http.MultipartFormDataContent();
                var png = new System.Net.Http.ByteArrayContent(new byte[] { 137, 80, 78, 71 });
                png.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
                form.Add(png, "f", "a.png");
                var json = Harness.Http("/MallApi/AgentHandler.ashx?" + query, form).Json;
                return (string)json["data"] ?? (string)json["msg"];
            }
            // The default folder is House, a FilePath with ../ is refused, and UpLoadMiroImage
            // uses the dealer's code as folder when signed in or reg without a token.
            Assert.Contains("/Upload/WorkOrder/House/", Upload("api=UpLoadImageNew&token=" + token));
            Assert.Equal("上传路径无效!", Upload("api=UpLoadImageNew&FilePath=../x&token=" + token));
            Assert.Contains("/Upload/WorkOrder/" + Dealer + "/", Upload("api=UpLoadMiroImage&token=" + token));
            Assert.Contains("/Upload/WorkOrder/reg/", Upload("api=UpLoadMiroImage"));
            // A body that is not multipart is refused with the empty-image message.
            Assert.Equal("上传图片为空!", (string)Harness.Http("/MallApi/AgentHandler.ashx?api=UpLoadMiroImage", new System.Net.Http.StringContent("a=b")).Json["msg"]);
            foreach (var query in new[] { "api=UpLoadMiroImage&token=" + token, "api=UpLoadMiroImage" }) // only a file of another type: nothing stored
                Assert.Equal("上传图片为空2!", (string)Harness.Http("/MallApi/AgentHandler.ashx?" + query, new System.Net.Http.MultipartFormDataContent { { new System.Net.Http.StringContent("x"), "f", "a.txt" } }).Json["msg"]);
        }
    }
}
