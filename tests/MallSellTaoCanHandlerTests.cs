/*
 * Drives SellTaoCanHandler through a consumer's purchases: package listing and ordering, WeChat
 * payment, repair-report payment, stored value, and withdrawal. The constructor seeds one
 * consumer, C1, with device D1, a device material (M-DEV), a package (M-PK) made of filters
 * (M-F1), a bound warranty (S1), two ORG1 app settings and a stored-value plan. Each call goes
 * through Harness.Post as a GET with sign "s". Payments are checked through the stub
 * WeChatPay.Orders list and through the rows left in the database.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class MallSellTaoCanHandlerTests
    {
        /// <summary>
        /// The one seeded consumer's phone; other numbers in the tests belong to no seeded
        /// consumer.
        /// </summary>
        private const string Mobile = "13800000001";

        public MallSellTaoCanHandlerTests()
        {
            Harness.Clear("sms_Consumer", "sms_ConsumerAddress", "sms_DeviceRecord", "sms_consumerProduct", "sms_material", "sms_productGoods",
                "sms_PackageGoods", "sms_GiveGoods", "sms_SecurityProduct", "sms_SecurityContrast", "psi_salesOrder", "psi_salesOrderGoods",
                "psi_retailsales", "psi_retailsalesGoods", "sys_code", "sys_OrganizeAppSettings", "sms_MoneyStorage", "sms_ConsumerStorageLog",
                "sms_ConsumerPrestoreMap", "sms_ConsumerPointWarehouse", "sms_WXRepair", "sms_Announcement");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,OpenID,Organize,OrganizeName,Deleted,CreateDate) values ('C1','Wang',@0,'o1','ORG1','Shop 1',0,@1)", Mobile, DateTime.Now);
            Harness.Exec("insert into sms_ConsumerAddress (ID,ConsumerID,DetailAddress) values (7,'C1','1 Lake Rd')");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,ProductCode,SerialNum,ConsumerAddressId) values ('D1','C1','M-DEV','SN1',7)");
            // Type 618 is the device, 732 is the package, and 619 is the filter. The package is
            // bound to warranty S1 through "|S1|".
            Material("M-DEV", "Purifier", "618", 1000m, "/Upload/p.png", null);
            Material("M-PK", "Filter year", "732", 300m, null, "|S1|");
            Material("M-F1", "PP filter", "619", 20m, null, null);
            // The package holds two M-F1 filters and gives one away, and applies to devices of
            // type 618.
            Harness.Exec("insert into sms_productGoods (BillNo,GoodNo,Num,deleted) values ('M-PK','M-F1',2,0)");
            Harness.Exec("insert into sms_GiveGoods (BillNo,GoodNo,Num) values ('M-PK','M-F1',1)");
            Harness.Exec("insert into sms_PackageGoods (BillNo,GoodNo,EquipmentType) values ('M-PK','M-DEV','618')");
            // The warranty extends 730 days and fits models RO-1 and RO-2; every material here is
            // RO-1.
            Harness.Exec("insert into sms_SecurityProduct (Number,Name,ExtendYearName,SellPrice) values ('S1','Extended',730,99)");
            Harness.Exec("insert into sms_SecurityContrast (ProductID,Model) values ('S1','RO-1,RO-2')");
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value,ParentCode,Seq,IsEnable) values ('T1','EquipmentType','Year plan','T1','732',1,1)");
            // Both rows belong to ORG1: wxshop1 supplies the appid and mch1 (Type '01') supplies
            // the merchant.
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo,MerchantSecretKey,Organize,Type) values ('wxshop1','sec1','ORG1',null),('mch1','key1','ORG1','01')");
            // The plan is valid from yesterday until 30 days ahead and adds 20 in interest to a
            // 100 deposit.
            Harness.Exec("insert into sms_MoneyStorage (StorageNo,StorageName,PrestoreAmount,InterestsMoney,AuditState,StartDate,EndDate,Organize) values (@0,@1,@2,@3,@4,@5,@6,@7)",
                "MS-1", "Plan 100", 100m, 20m, "已审核", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30), "ORG1");
        }

        /// <summary>
        /// Every material shares model RO-1, brand B1, type T1, a 730-day limit and 4 services, so
        /// they all match the seeded code, warranty and package rows.
        /// </summary>
        private static void Material(string code, string name, string type, decimal price, string pic, string securitys) =>
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,Model,EquipmentType,SalePrice,Pic,BindSecuritys,UsedBrand,UsedType,LimitedTime,ServiceTimes,IsEnable,Deleted) values (@0,@1,'RO-1',@2,@3,@4,@5,'B1','T1',730,4,1,0)",
                code, name, type, price, pic, securitys);

        // Payment calls read the client's address, which only a worker request has.
        private static JObject Get(string api, string args = "") =>
            Harness.Post(new SellTaoCanHandler(), "sign=s&api=" + api + "&" + args, "", verb: "GET").Json;

        /// <summary>
        /// Places a package order for M-PK on D1 and returns its bill number, which starts with
        /// "TC".
        /// </summary>
        private static string Order() => (string)Get("SubmitMicroTaoCanInfo", "Mobile=" + Mobile + "&productCode=M-PK&DeviceNO=D1")["data"];

        /// <summary>
        /// Starts a balance for C1 with TotalMoney and AmountLess both equal to money and nothing
        /// used; a null allowWithdrawal leaves no withdrawal date.
        /// </summary>
        private static void Balance(decimal money, string organize = "ORG1", string allowWithdrawal = null) =>
            Harness.Exec("insert into sms_ConsumerPrestoreMap (ConsumerID,Organize,TotalMoney,UsedMoney,AmountLess,AllowWithdrawalDate) values ('C1',@0,@1,0,@1,@2)", organize, money, allowWithdrawal);

        /// <summary>
        /// Sums over every consumer and organize, not only C1's rows.
        /// </summary>
        private static decimal AmountLess() => Harness.Scalar<decimal>("select sum(AmountLess) from sms_ConsumerPrestoreMap");

        [Fact]
        public void ConsumerChoosesAndBuysAPackage()
        {
            Assert.Equal("T1", (string)Get("GetTaoCanTypeList")["data"].Single()["value"]);
            Assert.Equal("M-F1", (string)Get("GetTaoCanList", "brand=B1&ProductCode=M-DEV&APPID=wxshop1")["data"].Single()["goodsList"][0]["MaterialCode"]);
            var home = Get("GetConsumerDeviceList", "KeyWords=" + Mobile)["data"].Single();
            Assert.Equal("1 Lake Rd", (string)home["Key"]);
            Assert.Equal("http://127.0.0.1:8080/image/p.png", (string)home["Value"][0]["Pic"]);
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,ProductCode,SerialNum) values ('D2','C1','M-DEV','SN2')");
            // D2 has no address, so the list gains a second group beside "1 Lake Rd".
            Assert.Equal(2, Get("GetConsumerDeviceList", "KeyWords=" + Mobile)["data"].Count()); // one device has no address
            var combo = Get("GetConsumerDeviceComboList", "ProductCode=M-DEV&Brand=B1&DeviceNo=D1")["data"]["combox"].Single();
            // Num 2 comes from the sms_productGoods row and is shown with a suffix.
            Assert.Equal("2个", (string)combo["product"][0]["Num"]);
            Assert.Equal("Extended", (string)combo["SecurityList"][0]["NameType"]);
            var combo1 = Get("GetConsumerDeviceComboList1", "ProductCode=M-DEV&Brand=B1&DeviceNo=D1")["data"]["Combolist"].Single()["item"];
            // The warranty's 730 days come back as 2 years.
            Assert.Equal(2, (int)combo1["SecurityExtendYear"]);
            Assert.Equal("PP filter", (string)combo1["PackageGiveGoodsList"][0]["MaterialName"]);

            var billNo = Order();
            Assert.StartsWith("TC", billNo);
            Assert.Equal("2年", (string)Get("GetConsumerComboListByDeviceNo", "DeviceNo=D1&model=RO-1")["data"]["goodslist"].Single()["LimitedTime"]);
            var pay = Get("PayMicroTaoCanInfo", "orderNum=" + billNo + "&openid=o1")["data"];
            Assert.Equal(billNo, (string)pay["orderNum"]);
            var order = WeChatPay.Orders.Last(o => o.OutTradeNo == billNo);
            // The package costs 300, and the WeChat fee is in fen, so 300 × 100 = 30000.
            Assert.Equal(30000, order.TotalFee);
            Assert.Equal("wx-mall-program", order.AppId);
            // Paying only creates the WeChat order, so the sales order stays unpaid.
            Assert.False(Harness.Scalar<bool>("select IsPay from psi_salesOrder where BillNo=@0", billNo));

            // The desk order takes the organize of the consumer who has the openid.
            Assert.StartsWith("TC", (string)Get("SubmitTaoCanInfo", "Mobile=" + Mobile + "&productCode=M-PK&openid=o1")["data"]);
            // Only one order carries PayType '119': the desk order from SubmitTaoCanInfo.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from psi_salesOrder where Organize='ORG1' and PayType='119'"));

            var shared = (string)Get("SubmitMicroTaoCanInfoYouSa", "Mobile=" + Mobile + "&productCode=M-PK")["data"];
            Assert.Equal(300m, Harness.Scalar<decimal>("select PayMoeny from psi_retailsales where BillNo=@0", shared));
            Get("PayMicroTaoCanInfoYouSa", "APPID=wxshop1&orderNum=" + shared + "&openid=o1");
            order = WeChatPay.Orders.Last(o => o.OutTradeNo == shared);
            // The shared-mall payment takes the appid from the wxshop1 row, the merchant from
            // mch1's row, and the package name as the body.
            Assert.Equal(new[] { "wxshop1", "mch1", "Filter year" }, new[] { order.AppId, order.MchId, order.Body });
        }

        [Fact]
        public void ConsumerReviewsBoughtPackages()
        {
            var billNo = Order();
            // Marks the order paid, so it shows up in the bought-package lists.
            Harness.Exec("update psi_salesOrder set IsPay=1");
            var unused = Get("GetConsumerBuyTaoCanAndFilterList", "Mobile=" + Mobile)["data"].Single()["OrderInfo"].Single(); // the package's goods until points are booked
            // With no warehouse rows yet, all 2 filters remain (FOtherNum 2).
            Assert.Equal(new[] { "PP filter", "2个", "2" }, new[] { (string)unused["MaterialName"], (string)unused["Num"], (string)unused["FOtherNum"] });
            // Rows are keyed by the device serial SN1. One has status 811 with an install date and
            // one has status 810 without; afterwards 1 is shown as used and 1 as remaining.
            Harness.Exec("insert into sms_ConsumerPointWarehouse (billno,GoodNo,UnitPrice,Num,status,InstallDate) values ('SN1','M-F1',20,1,'811',@0),('SN1','M-F1',20,1,'810',null)", DateTime.Now);
            Harness.Exec("insert into sms_Announcement (AnnouncementID,Title,Content) values ('A1','Deal','a b')");

            var mine = Get("GetConsumerComboList", "KeyWords=" + Mobile)["data"].Single();
            Assert.Equal(new[] { billNo, "1" }, new[] { (string)mine["SaleOrderID"], (string)mine["ispay"] });
            Assert.Equal(billNo, (string)Get("GetConsumerBuyTaoCanOrderList", "KeyWords=" + Mobile)["data"].Single()["BillNo"]);
            var info = Get("GetConsumerComboBuyInfo", "SerialNum=" + billNo + "&DeviceNo=D1")["data"];
            Assert.Equal("Purifier", (string)info["orderinfo"]["MaterialName"]);
            var goods = info["secondaryinfo"][0]["ProductList"].Single();
            Assert.Equal(new[] { "2个", "1", "1" }, new[] { (string)goods["Num"], (string)goods["UsedNum"], (string)goods["FOtherNum"] });
            var filters = Get("GetConsumerBuyTaoCanAndFilterList", "Mobile=" + Mobile)["data"].Single()["OrderInfo"].Single();
            Assert.Equal(new[] { "PP filter", "2个", "1" }, new[] { (string)filters["MaterialName"], (string)filters["Num"], (string)filters["FOtherNum"] });
            Assert.Equal("M-PK", (string)Get("GetComboList", "Mobile=" + Mobile)["data"].Single()["ProductCode"]);
            // The stored "a b" comes back with its space written as "+".
            Assert.Equal("a+b", (string)Get("GetDealContent", "ID=A1")["data"]["Content"]);
        }

        [Fact]
        public void ConsumerPaysARepairReport()
        {
            // R1 is due 50 and R2 80; neither is paid.
            Harness.Exec("insert into sms_WXRepair (RepairOrder,Mobile,Remark,totalPrice,IsPay) values ('R1',@0,'Filter change',50,0),('R2',@0,'Visit',80,0)", Mobile);
            Balance(120m);
            Assert.Equal("R1", (string)Get("SubmitWXRepairOrder", "RepairOrder=R1&openid=o1")["data"]["orderNum"]);
            Assert.Equal("wx-official-account", WeChatPay.Orders.Last(o => o.OutTradeNo == "R1").AppId);
            var due = Get("GetUserPayMoney", "orderNum=R1")["data"];
            // result1 is R1's 50 due, and result2 is the 120 balance.
            Assert.Equal(new[] { 50m, 120m }, new[] { (decimal)due["result1"], (decimal)due["result2"] });
            var paid = (string)Get("PayMicroUserWorkSheet", "APPID=wxshop1&orderNum=R1&openid=o1")["data"]["orderNum"];
            // This payment's trade number is R1 followed by five digits, while PayUserWorkSheet
            // reuses "R1" itself.
            Assert.Matches("^R1[0-9]{5}$", paid);
            Assert.Equal("mch1", WeChatPay.Orders.Last(o => o.OutTradeNo == paid).MchId);
            Get("PayUserWorkSheet", "orderNum=R1&openid=o1");
            Assert.Equal("保养滤芯费用支付", WeChatPay.Orders.Last(o => o.OutTradeNo == "R1").Body);

            Assert.Equal("1", (string)Get("PayOfflineWorkSheet", "orderNum=R2")["data"]);
            Assert.Equal("线下支付", Harness.Scalar<string>("select PayType from sms_WXRepair where RepairOrder='R2'"));
            Assert.Equal("1", (string)Get("PayLeftMoneyWorkSheet", "orderNum=R1&APPID=wxshop1")["data"]);
            // Paying R1 from the balance leaves 120 − 50 = 70.
            Assert.Equal(70m, AmountLess());
            Assert.True(Harness.Scalar<bool>("select IsPay from sms_WXRepair where RepairOrder='R1'"));
            // A report already paid is refused.
            Assert.Equal("该报单已经支付，请误重新支付", (string)Get("PayMicroUserWorkSheet", "orderNum=R1")["msg"]);
        }

        [Fact]
        public void StoredValueAndPreDeposit()
        {
            // The withdrawal date lies in the past, so withdrawal is allowed ("1").
            Balance(50m, allowWithdrawal: "2020-01-01");
            var plans = Get("GetMoneyStorage", "Mobile=" + Mobile + "&APPID=wxshop1")["data"];
            Assert.Equal(new[] { "MS-1", "50.00", "1" }, new[] { (string)plans["moneyStorage"][0]["StorageNo"], (string)plans["AmountLess"], (string)plans["canWithdraw"] });

            // Stores 100 under plan MS-1 for a second, unseeded phone with worker W1 as referrer.
            Assert.Equal("1", (string)Get("SubmitConsumerStorageLog", "Mobile=13800000002&trueMoney=100&StorageNo=MS-1&TuiJianWorkerID=W1")["data"]);
            Assert.Equal(1, (int)Get("GetConsumerStorageLogList", "TuiJianWorkerID=W1")["data"]["total"]);
            Assert.Equal("Plan 100", (string)Get("GetConsumerStorageLog", "Mobile=13800000002")["data"].Single()["StorageName"]);
            // The sum is 100 stored plus the plan's 20 interest = 120.
            Assert.Equal(120m, (decimal)Get("GetHistoryCostList", "Mobile=13800000002")["data"]["sum"]);
            var recharge = (string)Get("SubmitMicroConsumerStorageLog", "Mobile=" + Mobile + "&trueMoney=30&StorageNo=MS-1&TuiJianWorkerID=W1")["data"];
            // The recharge is logged as pending (PayStatus '1012') with W1 as referrer.
            Assert.Equal("W1", Harness.Scalar<string>("select TuiJianID from sms_ConsumerStorageLog where SaleOrderNo=@0 and PayStatus='1012'", recharge));
            Get("PayMicroConsumerStorageLog", "orderNum=" + recharge + "&openid=o1");
            // A 30 recharge becomes a 3000 fen WeChat fee.
            Assert.Equal(3000, WeChatPay.Orders.Last(o => o.OutTradeNo == recharge).TotalFee);

            // Lowers the package to 40 so that C1's balance of 50 covers it.
            Harness.Exec("update sms_material set SalePrice=40 where MaterialCode='M-PK'");
            var billNo = Order();
            Assert.Equal(billNo, (string)Get("SubmitMicroStoragePay", "orderNum=" + billNo + "&APPID=wxshop1")["data"]);
            Assert.True(Harness.Scalar<bool>("select IsPay from psi_salesOrder where BillNo=@0", billNo));
            // Paying from stored value marks the order paid and sets the consumer product to
            // status '1011'.
            Assert.Equal("1011", Harness.Scalar<string>("select Status from sms_consumerProduct where SaleOrderID=@0", billNo));

            // 50 − 40 leaves 10, and withdrawing takes all of it.
            Assert.Equal("10.00", (string)Get("SubmitMicroWithdrawalStorage", "Mobile=" + Mobile + "&APPID=wxshop1")["data"]);
            Assert.Equal(120m, AmountLess()); // the other consumer's recharge is all that is left
            Assert.Equal(10m, (decimal)Get("GetWithdrawalStorageList", "Mobile=" + Mobile)["data"].Single()["PayMoney"]);
        }

        [Fact]
        public void FailureAnswers()
        {
            // Each call here lacks a required argument or names unknown data and must answer with
            // its message without writing rows, which the final count checks.
            Assert.Equal("输入关键字查询", (string)Get("GetConsumerComboList")["msg"]);
            Assert.Equal("输入关键字查询", (string)Get("GetConsumerDeviceComboList")["msg"]);
            Assert.Empty(Get("GetConsumerDeviceComboList", "ProductCode=M-NONE&DeviceNo=D9")["data"]["combox"]);
            Assert.Equal("参数信息有误,请联系管理员！", (string)Get("GetConsumerStorageLogList")["msg"]);
            Assert.Equal("电话不可为空！", (string)Get("SubmitMicroConsumerStorageLog", "trueMoney=1")["msg"]);
            Assert.Equal("该购买套餐失败，请联系管理员!", (string)Get("SubmitMicroTaoCanInfo", "Mobile=" + Mobile + "&productCode=M-NONE")["msg"]);
            Assert.Equal("微信报单编码不能为空！", (string)Get("SubmitWXRepairOrder", "openid=o1")["msg"]);
            Assert.Equal("微信报单不存在！", (string)Get("SubmitWXRepairOrder", "RepairOrder=NONE&openid=o1")["msg"]);
            Assert.Equal("微信报单不存在！", (string)Get("PayOfflineWorkSheet", "orderNum=NONE")["msg"]);
            Assert.Equal("appsecret未设置", (string)Get("PayMicroTaoCanInfoYouSa", "APPID=unknown")["msg"]);
            // For the YouSa entry, "&APPID=wxshop1" rides in the api string, so it becomes its own
            // query argument.
            foreach (var pay in new[] { "SubmitMicroStoragePay", "PayMicroTaoCanInfo", "PayMicroTaoCanInfoYouSa&APPID=wxshop1", "PayMicroUserWorkSheet", "PayUserWorkSheet" })
                Assert.Equal("费用金额有问题", (string)Get(pay, "orderNum=NONE")["msg"]); // unknown order or report
            Assert.Equal("0", (string)Get("PayLeftMoneyWorkSheet", "orderNum=NONE")["data"]);
            Assert.Equal("电话不可为空！", (string)Get("GetWithdrawalStorageList")["msg"]);
            // Without any sign argument the handler refuses before dispatching.
            Assert.Equal(" No sign For Connection ", (string)Harness.Get(new SellTaoCanHandler(), "api=GetTaoCanTypeList").Json["msg"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from psi_salesOrder") + Harness.Scalar<int>("select count(*) from sms_ConsumerStorageLog"));
        }

        [Fact]
        public void BalancePaysOnlyWhatItCovers()
        {
            // The 100 balance belongs to ORG2, while the order is due 300.
            Balance(100m, "ORG2");
            var billNo = Order();
            Assert.Equal("储值余额不足", (string)Get("SubmitMicroStoragePay", "orderNum=" + billNo)["msg"]); // 300 due
            Harness.Exec("update sms_ConsumerPrestoreMap set AmountLess=300");
            // With APPID wxshop1 only ORG1's balance counts, and C1 has none there.
            Assert.Equal("储值余额不足", (string)Get("SubmitMicroStoragePay", "orderNum=" + billNo + "&APPID=wxshop1")["msg"]); // ORG1's balance only
            // Without APPID the ORG2 balance of 300 is used, leaving 0.
            Get("SubmitMicroStoragePay", "orderNum=" + billNo);
            Assert.Equal(0m, AmountLess());
            Assert.Equal("该订单已经支付，请误重新支付", (string)Get("SubmitMicroStoragePay", "orderNum=" + billNo)["msg"]);
        }

        [Fact]
        public void WithdrawalWaitsForItsDate()
        {
            // The withdrawal date is three days ahead, so nothing can be withdrawn and the 80
            // stays.
            Balance(80m, allowWithdrawal: DateTime.Now.AddDays(3).ToString("yyyy-MM-dd"));
            Assert.Equal("0", (string)Get("GetMoneyStorage", "Mobile=" + Mobile)["data"]["canWithdraw"]);
            Assert.Equal("暂无可提现的储值", (string)Get("SubmitMicroWithdrawalStorage", "Mobile=" + Mobile)["msg"]);
            Assert.Equal(80m, AmountLess());
        }

        [Fact]
        public void PackagesOnOfferFollowTheBuyerAndTheShop()
        {
            Material("M-PK2", "Other shop plan", "732", 90m, null, null);
            // M-PK2 is moved to ORG9, so it matches the purifier but not the wxshop1 shop.
            Harness.Exec("update sms_material set Organize='ORG9' where MaterialCode='M-PK2'");
            Harness.Exec("insert into sms_PackageGoods (BillNo,GoodNo,EquipmentType) values ('M-PK2','M-DEV','618')");
            // Without APPID both packages for the 618 device are offered; with APPID only ORG1's
            // M-PK is.
            Assert.Equal(2, Get("GetTaoCanList", "Mobile=" + Mobile)["data"].Count()); // packages for his purifier
            Assert.Equal("M-PK", (string)Get("GetTaoCanList", "Mobile=" + Mobile + "&APPID=wxshop1")["data"].Single()["product"]["MaterialCode"]);
            // A phone with no consumer gets an empty list.
            Assert.Empty(Get("GetTaoCanList", "Mobile=13800000009")["data"]);
        }

        [Fact]
        public void ExpiredPackagesAndDeadPostCasesAreLeftOut()
        {
            var billNo = Order();
            // Ending the consumer product yesterday removes it from the combo list.
            Harness.Exec("update sms_consumerProduct set EndDate=@0", DateTime.Now.AddDays(-1));
            Assert.Empty(Get("GetConsumerComboList", "KeyWords=" + Mobile)["data"]);
            // MallBaseHandler sends POST to the GET switch, which has no SubmitStorage case.
            var post = Harness.Post(new SellTaoCanHandler(), "", "sign=s&api=SubmitStorage&WorkOrderID=W&MoneyStorage=[]");
            // The POST is answered with status 501.
            Assert.Equal(501, post.Status);
        }
    }
}
