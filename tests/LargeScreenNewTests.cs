/*
 * Tests the big-screen dashboard handler against one small fixture that the constructor rebuilds
 * before each test. The fixture holds two consumers, four work orders, two devices and three sales
 * orders, plus the codes, workers, organizations, users and addresses they refer to. Rows are
 * dated either now or two years back, so period filters such as year, month or day see only the
 * recent rows. Data sends each api with a sign parameter and returns the reply's data member. The
 * fee call parses the raw body instead, because it also needs the count. The last test changes a
 * setting in the test host's configuration file.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class LargeScreenNewTests
    {
        public LargeScreenNewTests()
        {
            // Every table the dashboard reads is cleared first, so all counts come only from the
            // rows inserted below.
            Harness.Clear("sms_WorkOrder", "sms_Consumer", "sys_code", "sms_worker", "sys_organize", "sys_addressCode", "sms_DeviceRecord",
                "psi_salesOrder", "psi_salesOrderGoods", "sms_material", "sys_user", "sms_WorkerSettlementStandard");
            var now = DateTime.Now;
            // Two years back falls outside this year, month, week and day, so old rows drop out of
            // every period filter.
            var old = now.AddYears(-2);
            Harness.Exec("insert into sys_addressCode (id,name,pid) values ('44','广东省','0'),('4403','深圳市','44')");
            Harness.Exec("insert into sys_code (Code,CodeType,Text) values ('S1','ServiceType','Install'),('S2','ServiceType','Repair'),('618','EquipmentType','Machine'),('SRC1','Source','WeChat')");
            Harness.Exec("insert into sms_worker (WorkerCode,WorkerName) values ('W1','Li'),('W2','Wang')");
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,NetPointType) values ('ORG1','Point one','02'),('ORG2','Shop','01')");
            Harness.Exec("insert into sys_user (UserCode,UserName) values ('U1','Zhao'),('U2','Qian')");
            // Values bind by position to @0 and @1. C1 is new and has a source and an open ID,
            // while C2 is two years old and has neither.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Province,City,Source,MicroOpenID,CreateDate) values ('C1','Chen','44','4403','SRC1','o1',@0),('C2','Sun','44','4403',null,null,@1)", now, old);
            // WO1 to WO3 are dated now and WO4 two years back. Only WO1 and WO4 hold review
            // values, '5' and '3' in RespondentsMobile.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID,ServiceType,Source,ServicePoint,WorkerID,Status,CreateDate,FinishDate,HasWXReview,RespondentsMobile,EvaluateTime) values " +
                "('WO1','C1','S1','SRC1','ORG1','W1','790',@0,@0,1,'5',@0),('WO2','C1','S1','SRC1','ORG1','W1','617',@0,@0,null,null,null)," +
                "('WO3','C2','S2',null,'ORG1','W2','617',@0,null,null,null,null),('WO4','C2','S2',null,'ORG1','W2','790',@1,@1,1,'3',@1)", now, old);
            // WO1 has two settlement rows, 80 and 20, which sum to the 100.00 the fee test
            // expects. WO2 has 50.
            Harness.Exec("insert into sms_WorkerSettlementStandard (WorkOrderID,WorkerID,TotalMoney) values ('WO1','W1',80),('WO1','W1',20),('WO2','W1',50)");
            // Both devices were created now. D1's LastSecurityTime is 30 days ahead and D2's is
            // one day back.
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,Model,LastSecurityTime,CreateDate) values ('D1','C1','M1',@0,@1),('D2','C2','M1',@2,@1)", now.AddDays(30), now, now.AddDays(-1));
            Harness.Exec("insert into sms_material (MaterialCode,EquipmentType) values ('P1','618')");
            // B1 and B2 are dated now and B3 two years back, so this year's sales are 300 plus
            // 100, that is 400.00 over two orders.
            Harness.Exec("insert into psi_salesOrder (BillNo,Organize,CreatePerson,BillDate,TotalMoney,IsPay) values ('B1','ORG1','U1',@0,300,1),('B2','ORG2','U2',@0,100,0),('B3','ORG2','U2',@1,999,1)", now, old);
            // Only P1 has a material row, with EquipmentType 618, whose code text is Machine.
            Harness.Exec("insert into psi_salesOrderGoods (BillNo,ProductCode,GoodName,Num,Money) values ('B1','P1','Purifier',3,300),('B2','F1','Filter',5,100)");
        }

        private static JToken Data(string query) => Harness.Get(new LargeScreenNew(), "sign=s&" + query).Json["data"];

        [Fact]
        public void BigScreenShowsServiceKpis()
        {
            Assert.Equal("Bralera", (string)Data("api=GetWebStatic")["webcompany"]);
            var count = Data("api=GetOrderCount&type=year");
            // Three orders were created within the year. The test expects 3 in total and 2
            // finished.
            Assert.Equal(new[] { "3", "2" }, new[] { (string)count["Total"], (string)count["Finished"] });
            Assert.Equal(4, Data("api=GetEventOrder").Count());
            Assert.Equal("Install", (string)Data("api=GetWorkOrderList&type=month").First()["ServiceTypeName"]);
            // Both workers have two orders in the fixture, and W1 is expected first.
            Assert.Equal(new[] { "W1", "W2" }, Data("api=GetWorkerRank").Select(r => (string)r["WorkerCode"]).ToArray());
            // For today only one worker row is expected, with Num 2.
            Assert.Equal("2", (string)Data("api=GetWorkerRank&type=day").Single()["Num"]);
            Assert.Equal("广东省", (string)Data("api=GetMapData").Single()["Province"]);
            // Month values are the year times 100 plus the month, and only the current month has
            // finished orders within the year.
            Assert.Equal((DateTime.Now.Year * 100 + DateTime.Now.Month).ToString(), (string)Data("api=GetMonthFinishCount&type=year").Single()["Month"]);
            Assert.Equal("Install", (string)Data("api=GetWorkOrderTypeData&type=year").First()["ServiceTypeName"]);
            Assert.Equal("深圳市", (string)Data("api=GetWorkOrderAreaData").Single()["City"]);
            Assert.Equal("Point one", (string)Data("api=GetWorkOrderArea").Single()["OrganizeName"]);
            Assert.Equal("WeChat", (string)Data("api=GetOnlineData").First()["SourceName"]);
            // The stars expected are the two stored ratings, 5 then 3.
            Assert.Equal(new[] { "5", "3" }, Data("api=GetOrderEvaluation").Select(r => (string)r["Star"]).ToArray());

            // The reply carries count beside data, so the whole body is parsed rather than going
            // through Data.
            var fees = JObject.Parse(Harness.Get(new LargeScreenNew(), "sign=s&api=GetWorkerFeeCount&workercode=W1&IsSettlement=1&DateSelect=finishtime&DateMonth=thismonth").Body);
            Assert.Equal(1, (int)fees["count"]);
            // W1's two WO1 settlements, 80 and 20, give 100.00 in a single row.
            Assert.Equal("100.00", (string)fees["data"][0]["TotalMoney"]);
        }

        [Fact]
        public void BigScreenShowsSalesKpis()
        {
            var total = Data("api=GetSaleTotal&type=year");
            Assert.Equal(new[] { "2", "400.00" }, new[] { (string)total["OrderNum"], (string)total["TotalMoney"] });
            Assert.Equal("Shop", (string)Data("api=GetSaleRank").First()["OrganizeName"]);
            Assert.Equal("Zhao", (string)Data("api=GetSalerRank&type=year").First()["UserName"]);
            // 75 is the top seller's 300 out of this year's 400.
            Assert.Equal("75", (string)Data("api=GetSalerProgress&type=year").First()["Percent"]);
            Assert.Equal(2, Data("api=GetMonthSaleList").Count());
            Assert.Equal("Machine", (string)Data("api=GetSaleType").First()["TypeName"]);
            Assert.Equal("1", (string)Data("api=GetOrderTotal&type=month")["PaidNum"]);
            // Filter is expected first with 5 units, against the purifier's 3.
            Assert.Equal("Filter", (string)Data("api=GetOrderRank").First()["GoodName"]);
            Assert.Equal("WeChat", (string)Data("api=GetInfoFrom&type=day").Single()["SourceName"]);
        }

        [Fact]
        public void BigScreenShowsConsumersAndAssets()
        {
            var count = Data("api=GetConsumerCount&type=month");
            // Two consumers in total, and only C1 was created this month.
            Assert.Equal(new[] { "2", "1" }, new[] { (string)count["Total"], (string)count["NewNum"] });
            // Only C1 has a MicroOpenID.
            Assert.Equal("1", (string)Data("api=GetConsumerTotal")["WeiXinNum"]);
            Assert.Equal("2", (string)Data("api=GetConsumerDistribution").Single()["Num"]);
            var assets = Data("api=GetAssets");
            // Two devices, and of the two LastSecurityTime values only D1's lies ahead of now.
            Assert.Equal(new[] { "2", "1" }, new[] { (string)assets["Total"], (string)assets["SecurityNum"] });
            Assert.Equal("1", (string)Data("api=GetMaintainAssets").Single()["Num"]);
            Assert.Equal("广东省", (string)Data("api=GetAreaAssets&type=week").Single()["Province"]);
        }

        [Fact]
        public void OperatorConfiguresTheBigScreen()
        {
            // Only ORG1 has NetPointType 02.
            Assert.Equal("Point one", (string)Data("api=GetAttributeSelect&code=02").Single()["text"]);
            // SetScreenConfig answers 1 and writes the value into the running host's config file,
            // which is then read back as XML. The change remains in that file after the test.
            Assert.Equal("1", (string)Data("api=SetScreenConfig&config=ScreenTitle&set=North"));
            var file = System.Xml.Linq.XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            Assert.Equal("North", (string)file.Descendants("add").Single(e => (string)e.Attribute("key") == "ScreenTitle").Attribute("value"));
            // ProductImg is expected to be the same image base that the mall picture URLs use.
            Assert.Equal("http://127.0.0.1:8080/image", (string)Data("api=GetScreenConfig&config=ProductImg"));
        }
    }
}
