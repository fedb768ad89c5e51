/*
 * Drives SellTaoCanHandler against shared database tables. Each test builds a query string
 * carrying the signed-in worker's token, calls one api through Harness, and checks the JSON answer
 * or the rows left behind. The constructor empties the tables these tests use and seeds one
 * consumer with an address and a device. It also seeds a device material, a package material
 * holding two filters, a security product, two codes and an approved stored-value plan, so every
 * test starts from the same state. Payment calls go through Pay and are checked against the orders
 * recorded by the WeChatPay stub.
 */
using System;
using System.Linq;
using System.Web;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// xUnit runs the classes of the "db" collection one after another, which matters because each
    /// of them clears and reseeds the same tables.
    /// </summary>
    [Collection("db")]
    public class SellTaoCanHandlerTests
    {
        private const string Worker = "13900000301";
        private readonly string token;

        public SellTaoCanHandlerTests()
        {
            // Clearing comes first so rows from an earlier test cannot leak into the counts and
            // Single() calls below.
            Harness.Clear("sms_Consumer", "sms_ConsumerAddress", "sms_DeviceRecord", "sms_consumerProduct", "sms_material", "sms_productGoods",
                "sms_PackageGoods", "sms_SecurityProduct", "sms_SecurityContrast", "psi_salesOrder", "psi_salesOrderGoods", "sys_code",
                "sms_MoneyStorage", "sms_ConsumerStorageLog", "sms_ConsumerPrestoreMap", "sms_WXRepair", "sms_Announcement", "sms_WorkOrder", "sms_WorkOrderMoneyStorage");
            // Signed in after the clear; this token goes into every request that Get and Pay
            // build.
            token = Harness.SignIn(Worker, "P301");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Deleted,CreateDate) values ('C1','Wang','13800000001',0,@0)", DateTime.Now);
            Harness.Exec("insert into sms_ConsumerAddress (ID,ConsumerID,DetailAddress) values (7,'C1','1 Lake Rd')");
            // D1 links C1, the device material M-DEV and address 7. Its SerialNum SN1 is what the
            // mini-program package order is expected to copy.
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,ProductCode,SerialNum,ConsumerAddressId) values ('D1','C1','M-DEV','SN1',7)");
            Material("M-DEV", "Purifier", "618", 1000m, "/Upload/p.png", null);
            // M-PK is the package. Its price of 300 becomes the sale order's PayMoeny and the
            // 30000 WeChat fee, and its BindSecuritys value names S1.
            Material("M-PK", "Filter year", "732", 300m, null, "|S1|");
            Material("M-F1", "PP filter", "619", 20m, null, null);
            // M-PK contains two M-F1 filters, which the combo list shows as "2个".
            Harness.Exec("insert into sms_productGoods (BillNo,GoodNo,Num,deleted) values ('M-PK','M-F1',2,0)");
            // Links package M-PK to device material M-DEV and its equipment type, so the combo
            // lookup for D1 can find the package.
            Harness.Exec("insert into sms_PackageGoods (BillNo,GoodNo,EquipmentType) values ('M-PK','M-DEV','618')");
            // The combo test expects this ExtendYearName of 730 back as SecurityExtendYearName
            // "2".
            Harness.Exec("insert into sms_SecurityProduct (Number,Name,ExtendYearName,SellPrice) values ('S1','Extended',730,99)");
            // The model list includes RO-1, the model every seeded material carries.
            Harness.Exec("insert into sms_SecurityContrast (ProductID,Model) values ('S1','RO-1,RO-2')");
            // Two codes. The pay-type row's Text "Cash" is what the sale order is expected to show
            // as PayTypeName. The T1 row sits under parent 732, M-PK's EquipmentType, and
            // GetTaoCanTypeList returns its value.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,Value,ParentCode,Seq,IsEnable) values ('P102','PayType','Cash','102',null,1,1),('T1','EquipmentType','Year plan','T1','732',1,1)");
            // An approved plan valid from yesterday until 30 days ahead: prestore 100 plus
            // interest 20. That is why its TotalMoney and every credited balance in the recharge
            // test come to 120.
            Harness.Exec("insert into sms_MoneyStorage (StorageNo,StorageName,PrestoreAmount,InterestsMoney,AuditState,StartDate,EndDate) values (@0,@1,@2,@3,@4,@5,@6)",
                "MS-1", "Plan 100", 100m, 20m, "已审核", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30));
        }

        /// <summary>
        /// Inserts an enabled, undeleted material. All of them share model RO-1, brand B1, used
        /// type T1, a limit of 730 and 4 service times, so only code, name, equipment type, price,
        /// picture and bound securities vary.
        /// </summary>
        private static void Material(string code, string name, string type, decimal price, string pic, string securitys) =>
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,Model,EquipmentType,SalePrice,Pic,BindSecuritys,UsedBrand,UsedType,LimitedTime,ServiceTimes,IsEnable,Deleted) values (@0,@1,'RO-1',@2,@3,@4,@5,'B1','T1',730,4,1,0)",
                code, name, type, price, pic, securitys);

        /// <summary>
        /// Joins api, token and extra args into a GET query. With no args the query ends in a bare
        /// '&amp;', which these tests show the handler accepts.
        /// </summary>
        private JObject Get(string api, string args = "") => Harness.Get(new SellTaoCanHandler(), "api=" + api + "&token=" + token + "&" + args).Json;

        // Payment calls read the client's address, which only a worker request has.
        private JObject Pay(string api, string args) => Harness.Post(new SellTaoCanHandler(), "api=" + api + "&token=" + token + "&" + args, "", verb: "GET").Json;

        /// <summary>
        /// AmountLess is the remaining stored value that recharges add to and stored-value payments
        /// draw from.
        /// </summary>
        private static decimal Balance(string consumer) => Harness.Scalar<decimal>("select AmountLess from sms_ConsumerPrestoreMap where ConsumerID=@0", consumer);

        [Fact]
        public void TechnicianSellsAPackage()
        {
            // KeyWords holds only a prefix of C1's mobile, so the search is expected to match part
            // of a number.
            Assert.Equal("C1", (string)Get("GetConsumerList", "KeyWords=1380000")["data"].Single()["ConsumerID"]);
            var devices = Get("GetConsumerDeviceList", "KeyWords=13800000001")["data"];
            Assert.Equal("DeviceInfo", (string)devices["DataType"]);
            // The material's relative /Upload/p.png comes back as an absolute image URL on the
            // test host.
            Assert.Equal("http://127.0.0.1:8080/image/p.png", (string)devices["list"][0]["DeviceList"][0]["Pic"]);
            // The combo lookup is keyed by device material, device number and model; data.data
            // holds the packages that fit.
            var combos = Get("GetConsumerDeviceComboList", "ProductCode=M-DEV&DeviceNo=D1&model=RO-1")["data"]["data"].Single();
            Assert.Equal("2", (string)combos["product"]["SecurityExtendYearName"]);
            Assert.Equal("2个", (string)combos["goodsList"][0]["Num"]);
            Assert.Equal("T1", (string)Get("GetTaoCanTypeList")["data"].Single()["value"]);
            Assert.Equal("M-F1", (string)Get("GetTaoCanList", "brand=B1")["data"].Single()["goodsList"][0]["MaterialCode"]);

            // C1's existing mobile is used, so the sale must reuse C1, as the consumer count below
            // confirms. The order records the package's 300 as unpaid.
            var sold = Get("SubmitTaoCanInfo", "Mobile=13800000001&productCode=M-PK&TuiJianWorkerID=" + Worker);
            Assert.Equal("1", (string)sold["status"]);
            // PayMoeny is the column's own spelling; 300 is M-PK's SalePrice.
            var billNo = Harness.Scalar<string>("select BillNo from psi_salesOrder where ConsumerID='C1' and PayMoeny=300 and IsPay=0");
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_Consumer"));
            Assert.Equal("Cash", (string)Get("GetSaleOrderInfo", "OrderNum=" + billNo)["data"]["PayTypeName"]);
            Assert.Equal("M-PK", (string)Get("GetConsumerComboBuyInfo", "SaleOrderID=" + billNo)["data"]["consumerGoods"][0]["product"]["MaterialCode"]);
            Assert.Equal(billNo, (string)Get("GetConsumerComboList", "KeyWords=13800000001")["data"].Single()["SaleOrderID"]);
            Assert.Equal("M-PK", (string)Get("GetComboList", "Mobile=13800000001")["data"].Single()["ProductCode"]);

            // a device whose material has no picture
            Harness.Exec("update sms_material set Pic=null where MaterialCode='M-DEV'");
            // With Pic set to null, the device info still resolves with the material's name.
            Assert.Equal("Purifier", (string)Get("GetConsumerDeviceComboList", "ProductCode=M-DEV&DeviceNo=D1&model=RO-1")["data"]["deviceInfo"]["MaterialName"]);
            // Binding the sold package's product row to D1 lets the buy info fill consumerObj from
            // the device's material.
            Harness.Exec("update sms_consumerProduct set DeviceNo='D1' where SaleOrderID=@0", billNo);
            Assert.Equal("Purifier", (string)Get("GetConsumerComboBuyInfo", "SaleOrderID=" + billNo)["data"]["consumerObj"]["MaterialName"]);
            // An unknown sale order number gets the not-found message instead of data.
            Assert.Equal("未找到销售单", (string)Get("GetConsumerComboBuyInfo", "SaleOrderID=NONE")["msg"]);
        }

        [Fact]
        public void StoredValueRechargeAndHistory()
        {
            // TotalMoney is 120, which is prestore 100 plus interest 20.
            Assert.Equal(120m, (decimal)Get("GetMoneyStorageList")["data"].Single()["TotalMoney"]);
            // 13800000002 is not a consumer yet, so the recharge is expected to create one named
            // Li.
            var recharge = Get("SubmitConsumerStorageLog", "Mobile=13800000002&Name=Li&trueMoney=100&StorageNo=MS-1&TuiJianWorkerID=" + Worker);
            Assert.Equal("1", (string)recharge["status"]);
            var consumer = Harness.Scalar<string>("select ConsumerID from sms_Consumer where Mobile='13800000002'");
            // The full 120 is credited, not just the 100 paid.
            Assert.Equal(120m, Balance(consumer));
            var list = Get("GetConsumerStorageLogList", "Mobile=13800000002")["data"];
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal(120m, (decimal)list["rows"][0]["PrestoreMoney"]);
            Assert.Equal("Plan 100", (string)Get("GetConsumerStorageLog", "Mobile=13800000002")["data"].Single()["StorageName"]);
            Assert.Equal(120m, (decimal)Get("GetHistoryCostList", "Mobile=13800000002")["data"]["sum"]);

            // The mini-program recharge returns a new order number starting with YC. It is stored
            // with pay status 1012 and nothing is credited yet.
            var orderNo = (string)Get("SubmitMicroConsumerStorageLog", "Mobile=13800000002&trueMoney=50&StorageNo=MS-1")["data"];
            Assert.StartsWith("YC", orderNo);
            Assert.Equal("1012", Harness.Scalar<string>("select PayStatus from sms_ConsumerStorageLog where SaleOrderNo=@0", orderNo));
            var pay = Pay("PayMicroConsumerStorageLog", "orderNum=" + orderNo + "&openid=o1")["data"];
            Assert.Equal(orderNo, (string)pay["orderNum"]);
            // The stub records fees in cents: trueMoney 50 × 100 = 5000.
            Assert.Equal(5000, WeChatPay.Orders.Last(o => o.OutTradeNo == orderNo).TotalFee);
            Assert.Equal(120m, Balance(consumer)); // unpaid: nothing credited
        }

        [Fact]
        public void MiniProgramPackageOrderIsPaidByWeChat()
        {
            // A package order to be paid by WeChat; DeviceNO ties it to D1.
            var orderNo = (string)Get("SubmitMicroTaoCanInfo", "Mobile=13800000001&productCode=M-PK&paytype=119&DeviceNO=D1")["data"];
            // SN1 is taken from D1's device record.
            Assert.Equal("SN1", Harness.Scalar<string>("select SerialNum from sms_consumerProduct where SaleOrderID=@0", orderNo));
            var pay = Pay("PayMicroTaoCanInfo", "orderNum=" + orderNo + "&openid=o1")["data"];
            Assert.StartsWith("prepay_id=", (string)pay["package"]);
            var order = WeChatPay.Orders.Last(o => o.OutTradeNo == orderNo);
            Assert.Equal("Filter year", order.Body);
            // 300 × 100 = 30000 cents, and the order body is the package's material name.
            Assert.Equal(30000, order.TotalFee);
            // Only a prepay is created, so neither the stub order nor the sale order is marked
            // paid.
            Assert.False(order.Paid);
            Assert.False(Harness.Scalar<bool>("select IsPay from psi_salesOrder where BillNo=@0", orderNo));
        }

        [Fact]
        public void ConsumerPaysARepairReport()
        {
            // Two unpaid reports on C1's mobile. R1 at 50 serves the WeChat and stored-value
            // paths; R2 at 80 serves offline payment and the short-balance case.
            Harness.Exec("insert into sms_WXRepair (RepairOrder,Mobile,Remark,totalPrice,IsPay) values ('R1','13800000001','Filter change',50,0),('R2','13800000001','Visit',80,0)");
            // C1 starts with 120 of stored value.
            Harness.Exec("insert into sms_ConsumerPrestoreMap (ConsumerID,Organize,TotalMoney,UsedMoney,AmountLess) values ('C1','',120,0,120)");
            var due = Get("GetUserPayMoney", "orderNum=R1")["data"];
            Assert.Equal(50m, (decimal)due["DueMoney"]);
            Assert.Equal(120m, (decimal)due["AmountLess"]);
            Assert.Equal("R1", (string)Pay("SubmitWXRepairOrder", "RepairOrder=R1&openid=o1")["data"]["orderNum"]);
            // The stub records which app id the WeChat order went through.
            Assert.Equal("wx-official-account", WeChatPay.Orders.Last(o => o.OutTradeNo == "R1").AppId);
            // Paying R1 again through PayUserWorkSheet records another order for R1, and Last
            // picks that newer one to check its body.
            Pay("PayUserWorkSheet", "orderNum=R1&openid=o1");
            Assert.Equal("保养滤芯费用支付", WeChatPay.Orders.Last(o => o.OutTradeNo == "R1").Body);

            // Offline payment answers "1", and the report's PayType records it.
            Assert.Equal("1", (string)Get("PayOfflineWorkSheet", "orderNum=R2")["data"]);
            Assert.Equal("线下支付", Harness.Scalar<string>("select PayType from sms_WXRepair where RepairOrder='R2'"));

            // Stored-value payment leaves 120 − 50 = 70 and marks R1 paid.
            Assert.Equal("1", (string)Get("PayLeftMoneyWorkSheet", "orderNum=R1")["data"]);
            Assert.Equal(70m, Balance("C1"));
            Assert.True(Harness.Scalar<bool>("select IsPay from sms_WXRepair where RepairOrder='R1'"));
            // A second stored-value payment of the same report is refused with a message.
            Assert.Equal("该报单已经支付，请误重新支付", (string)Get("PayLeftMoneyWorkSheet", "orderNum=R1")["msg"]);
            Assert.Equal("0", (string)Get("PayLeftMoneyWorkSheet", "orderNum=R2")["data"]); // 80 > 70 left
        }

        [Fact]
        public void PreDepositOnAWorkOrder()
        {
            // A bare work order to attach stored-value plans to.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID) values ('WO-ST-1')");
            // A format template: {0} takes the api name, and the trailing '&' lets the
            // api-specific field follow.
            var post = "api={0}&token=" + token + "&WorkOrderID=WO-ST-1&";
            // All parameters go in the body, with an empty query. MoneyStorage is a JSON array of
            // plan numbers, URL-encoded.
            Assert.Equal("1", (string)Harness.Post(new SellTaoCanHandler(), "", string.Format(post, "SubmitStorage") + "MoneyStorage=" + HttpUtility.UrlEncode("[\"MS-1\"]")).Json["status"]);
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_WorkOrderMoneyStorage where WorkOrderID='WO-ST-1'"));
            // Deleting by StorageNo removes the only link row, so the table ends empty.
            Assert.Equal("1", (string)Harness.Post(new SellTaoCanHandler(), "", string.Format(post, "DeleteStorage") + "StorageNo=MS-1").Json["status"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_WorkOrderMoneyStorage"));
        }

        [Fact]
        public void ReadsANotice()
        {
            Harness.Exec("insert into sms_Announcement (AnnouncementID,Title,Content) values ('A1','Notice','a b&c')");
            // Content comes back form-URL-encoded: the space becomes '+' and '&' becomes %26.
            Assert.Equal("a+b%26c", (string)Get("GetDealContent", "ID=A1")["data"]["Content"]);
        }

        [Fact]
        public void FailureAnswers()
        {
            // Without KeyWords the consumer search answers with a prompt instead of data.
            Assert.Equal("输入关键字查询", (string)Get("GetConsumerList")["msg"]);
            // A recharge without a mobile is refused first.
            Assert.Equal("电话不可为空！", (string)Get("SubmitConsumerStorageLog", "trueMoney=1")["msg"]);
            // An unknown plan number fails the recharge.
            Assert.Equal("该预存方案还未启用或充值失败，请联系管理员!", (string)Get("SubmitConsumerStorageLog", "Mobile=13800000001&trueMoney=1&StorageNo=MS-NONE")["msg"]);
            // An unknown package code fails the sale.
            Assert.Equal("该购买套餐失败，请联系管理员!", (string)Get("SubmitTaoCanInfo", "Mobile=13800000001&productCode=M-NONE")["msg"]);
            // A payment request without RepairOrder is refused.
            Assert.Equal("微信报单编码不能为空！", (string)Pay("SubmitWXRepairOrder", "openid=o1")["msg"]);
            // an unknown report, as the mall's handler answers it
            Assert.Equal("微信报单不存在！", (string)Pay("SubmitWXRepairOrder", "RepairOrder=NONE&openid=o1")["msg"]);
            // Offline payment of an unknown report gets the same not-found message as the WeChat
            // path.
            Assert.Equal("微信报单不存在！", (string)Get("PayOfflineWorkSheet", "orderNum=NONE")["msg"]);
            // For an unknown report, PayUserWorkSheet answers with an amount problem instead.
            Assert.Equal("费用金额有问题", (string)Pay("PayUserWorkSheet", "orderNum=NONE&openid=o1")["msg"]);
            // Stored-value payment of an unknown report answers "0", as for a short balance.
            Assert.Equal("0", (string)Get("PayLeftMoneyWorkSheet", "orderNum=NONE")["data"]);
            // None of the failing calls above may leave a sale order or a storage log behind.
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from psi_salesOrder") + Harness.Scalar<int>("select count(*) from sms_ConsumerStorageLog"));
        }

        [Fact]
        public void AConsumerWithoutDeviceIsFoundByHisRecord()
        {
            // C2 has no device record; its address is on the consumer row itself.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,DetailAddress,Deleted) values ('C2','Zhao','13800000009','2 Hill St',0)");
            var data = Get("GetConsumerDeviceList", "KeyWords=13800000009")["data"];
            // With no matching device, DataType is ConsumerInfo and the list rows come from the
            // consumer.
            Assert.Equal("ConsumerInfo", (string)data["DataType"]);
            Assert.Equal("2 Hill St", (string)data["list"][0]["DetailAddress"]);
        }
    }
}
