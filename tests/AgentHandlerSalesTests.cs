/*
 * Drives the agent handler's sales, payment, stock-audit and commission-withdrawal endpoints end
 * to end against the test database. The constructor seeds one signed-in guide in organize D1, a
 * warehouse mapped to D1, two materials, one consumer, and an agent account whose two audited
 * commissions of 20 and 30 add up to the 50 it can draw. Each test calls the handler through the
 * Post and Get helpers, which add the stored token. It then reads the handler's JSON answer and
 * checks the resulting rows with direct SQL. Amounts are traced from request to stored value, so
 * the expected numbers follow from the request bodies.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, and these tests rewrite shared
    /// tables, so they stay in the db collection.
    /// </summary>
    [Collection("db")]
    public class AgentHandlerSalesTests
    {
        /// <summary>
        /// This code is used as the user code, the user id and the mobile number, so endpoints that
        /// look a user up by any of these find the same guide.
        /// </summary>
        const string Seller = "13900001201";
        readonly string token;

        /// <summary>
        /// xUnit builds a new instance for every test, so the tables passed to Harness.Clear are
        /// reset and seeded again before each test runs.
        /// </summary>
        public AgentHandlerSalesTests()
        {
            Harness.Clear("sys_user", "sys_organize", "sms_material", "sms_Consumer", "sms_ConsumerAddress", "gc_Retailsales", "gc_RetailsalesGoods", "gc_RetailsalesPayLog",
                "sys_warehouse", "sys_warehouseOrganizeMap", "wsi_warehouseStock", "psi_retailsales", "psi_retailsalesGoods", "psi_salesOutbound", "psi_salesOutGoods",
                "psi_warehousing", "psi_warehousingGoods", "psi_transfersapply", "sms_AgentAccount", "sms_AgentCommission", "sms_AgentWithDraw", "sms_AgentWithDrawPay", "app_error_log");
            Harness.Exec("insert into sys_user (UserCode,UserId,UserName,OrganizeCode,IsEnable) values (@0,@0,'Guide','D1',1)", Seller);
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,UperOrganize) values ('D1','Dealer one','HQ')");
            Harness.Exec("insert into sys_warehouse (WarehouseCode,WarehouseName,ParentCode) values ('WD','Dealer store',null)");
            Harness.Exec("insert into sys_warehouseOrganizeMap (WarehouseCode,OrganizeCode) values ('WD','D1')");
            // M1 has MaterialType IT and M2 has XX, so an industryType=IT query can only return
            // M1.
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,MaterialType,SalePrice,Deleted,IsEnable) values ('M1','Filter','IT',10,0,1),('M2','Pump','XX',10,0,1)");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Organize,CreateDate) values ('C1','Wang','13700000001','D1',now())");
            // CanDrawMoneySum of 50 equals the two commission rows below (20 + 30), which is the
            // amount the withdrawal tests draw.
            Harness.Exec("insert into sms_AgentAccount (OrganizeCode,CanDrawMoneySum,PrepareDrawMoneySum,AlreadyDrawMoneySum) values ('D1',50,0,0)");
            Harness.Exec("insert into sms_AgentCommission (RowId,OrganizeCode,CommissionType,CommissionFee,IsAudi,WithDrawMoneyState,CreateDate) values ('R1','D1','02',20,1,'0',now()),('R2','D1','02',30,1,'0',now())");
            // Sign-in comes last, after the user row exists, and every helper call appends this
            // token.
            token = Harness.SignIn(Seller, "D1");
        }

        /// <summary>
        /// The api key travels in the query string and the body is posted as JSON text.
        /// </summary>
        Answer Post(string key, object body) =>
            Harness.Post(new AgentHandler(), "api=" + key + "&token=" + token, JObject.FromObject(body).ToString(), "application/json");
        Answer Get(string query) => Harness.Get(new AgentHandler(), query + "&token=" + token);
        /// <summary>
        /// Fails with the whole answer as the message unless status is "1", and returns the data
        /// node for further checks.
        /// </summary>
        static JToken Ok(Answer a) { Assert.True((string)a.Json["status"] == "1", a.ToString()); return a.Json["data"]; }
        static string Msg(Answer a) => (string)a.Json["msg"];
        static decimal Money(string sql, params object[] values) => Harness.Scalar<decimal>(sql, values);
        /// <summary>
        /// Tests that use this insert the WD/M1 stock row first.
        /// </summary>
        static int Stock() => Harness.Scalar<int>("select StockNum from wsi_warehouseStock where WarehouseCode='WD' and MaterialCode='M1'");

        [Fact]
        public void GuideSellsTakesPaymentAndReadsTheOrder()
        {
            // Only M1 is both in industry IT and has a name containing "Fil", so the page holds
            // exactly one row.
            var page = Ok(Get("api=GetSalesOrderMaterialPage&industryType=IT&key=Fil"));
            Assert.Equal("M1", (string)page["rows"].Single()["MaterialCode"]);
            // Contract 100 with 2 units at 45 gives the goods line total of 2 × 45 = 90 checked
            // next.
            var bill = (string)Ok(Post("SubmitSalesOrder", new { ConsumerID = "C1", ContractMoney = "100", materials = new[] { new { GoodNo = "M1", Num = "2", DealPrice = "45" } } }));
            Assert.Equal(90m, Money("select DealPrice*Num from gc_RetailsalesGoods where BillNo=@0", bill));
            // A payment of 30 against the contract of 100 leaves NotPayMoney at 100 − 30 = 70.
            Ok(Post("AddPayLog", new { ConsumerID = "C1", BillNo = bill, BankAccount = "B1", PayMoney = "30", PayDate = "2024-05-01", PayType = "1", PayPic = "p.jpg" }));
            Assert.Equal(70m, Money("select NotPayMoney from gc_Retailsales where BillNo=@0", bill));

            // The detail answer has Bill, Goods, Contact and PayLog parts, and money comes back as
            // two-decimal strings.
            var detail = Ok(Get("api=GetDetailSalesOrder&BillNo=" + bill));
            Assert.Equal("30.00", (string)detail["Bill"]["PayMoney"]);
            Assert.Equal("45.00", (string)detail["Goods"].Single()["DealPrice"]);
            Assert.Equal("Wang", (string)detail["Contact"]["Name"]);
            Assert.Equal("30.00", (string)detail["PayLog"].Single()["PayMoney"]);
            Assert.Equal(bill, (string)Ok(Get("api=GetSalesOrderList"))["agentlist"].Single()["BillNo"]);
            // A UserCode other than the signed-in guide is refused with the no-access message
            // rather than an empty list.
            Assert.Equal("该号码无权限访问，请联系平台核实", (string)Get("api=GetSalesOrderList&UserCode=13900009999").Json["msg"]);
        }

        [Fact]
        public void PaymentsBindRefundOnceAndNeedTheirFields()
        {
            // There is no DealPrice here, and the contract of 50 is what the bound and refunded
            // payments below move against.
            var bill = (string)Ok(Post("SubmitSalesOrder", new { ConsumerID = "C1", ContractMoney = "50", materials = new[] { new { GoodNo = "M1", Num = "1" } } }));
            // Without PayPic the payment is refused and nothing is stored, so the scalar read
            // below finds only the 20 payment.
            Assert.Equal("请上传收款凭证!", Msg(Post("AddPayLog", new { ConsumerID = "C1", BillNo = "", BankAccount = "B", PayMoney = "5", PayDate = "2024-05-01", PayType = "1" })));
            Ok(Post("AddPayLog", new { ConsumerID = "C1", BillNo = "", BankAccount = "B", PayMoney = "20", PayDate = "2024-05-01", PayType = "1", PayPic = "p" }));
            var payLog = Harness.Scalar<string>("select PayLogBillNo from gc_RetailsalesPayLog");
            // Binding the unbound 20 payment to the order lowers NotPayMoney from 50 to 30.
            Ok(Post("RetailsalesPayLogBindBillNo", new { PayLogBillNo = payLog, BillNo = bill }));
            Assert.Equal(30m, Money("select NotPayMoney from gc_Retailsales where BillNo=@0", bill));
            // Rejecting refunds the payment once: a second rejection answers status -1, and
            // NotPayMoney returns to 50.
            Ok(Post("RejectPayLog", new { payLogBillNo = payLog, remark = "wrong" }));
            Assert.Equal("-1", (string)Post("RejectPayLog", new { payLogBillNo = payLog }).Json["status"]);
            Assert.Equal(50m, Money("select NotPayMoney from gc_Retailsales where BillNo=@0", bill));
            // A refunded payment can no longer be bound to a sales order.
            Assert.Equal("该收款单据已退款,暂不能关联销售单!", Msg(Post("RetailsalesPayLogBindBillNo", new { PayLogBillNo = payLog, BillNo = bill })));
            // A new unbound payment is still accepted after the refund.
            Ok(Post("AddPayLog", new { ConsumerID = "C1", BillNo = "", BankAccount = "B", PayMoney = "7", PayDate = "2024-05-01", PayType = "1", PayPic = "p" }));
        }

        [Fact]
        public void RetailSaleIsAuditedOnceAndReturnedGoodsComeBack()
        {
            // Stock starts at 5, so the audit of 2 leaves 3.
            Harness.Exec("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values ('WD','M1',5)");
            var bill = (string)Ok(Post("SubmitRetailsales", new { Moblie = Seller, warehouseType = "1", materials = new[] { new { GoodNo = "M1", Num = "2" } } }));
            Ok(Get("api=SalesAudit&billno=" + bill + "&remark=ok"));
            Assert.Equal(3, Stock());
            // Auditing the same bill a second time answers status 0, and stock is not deducted
            // again.
            Assert.Equal("0", (string)Get("api=SalesAudit&billno=" + bill).Json["status"]);

            // The outbound bill is inserted directly in wait state; its send audit takes 1 more,
            // leaving 3 − 1 = 2.
            Harness.Exec("insert into psi_salesOutbound (BillNo,Warehouse,AuditState) values ('CK1','WD','wait')");
            Harness.Exec("insert into psi_salesOutGoods (BillNo,GoodNo,Num) values ('CK1','M1',1)");
            Ok(Post("SaleSendAudit", new { billno = "CK1", logisticscompany = "SF", logisticsbillno = "SF9" }));
            Assert.Equal(2, Stock());
            // The return is raised against outbound CK1, and auditing it puts the 1 unit back,
            // giving 3.
            var back = (string)Ok(Post("SaleBackStock", new { outbillno = "CK1", remark = "broken" }));
            Ok(Get("api=SalesBackAudit&billno=" + back + "&reason=passed&remark=ok"));
            Assert.Equal(3, Stock());
        }

        [Fact]
        public void DealerReadsAccountDrawsCommissionAndIsPaid()
        {
            // This endpoint is read through a raw HTTP request, and total shows the seeded
            // CanDrawMoneySum of 50 as "50.00".
            var account = JObject.Parse(Harness.Http("/MallApi/AgentHandler.ashx?api=GetAgentAccount&token=" + token).Body)["data"];
            Assert.Equal("50.00", (string)account["total"]);
            Assert.Equal("待提现", (string)Ok(Get("api=ProfitHistory&ButtonType=1"))[0]["WithDrawMoneyState"]);
            // sumPrice 50 matches R1 + R2 = 20 + 30.
            var body = new { RowIdList = new[] { new { RowId = "R1" }, new { RowId = "R2" } }, BankAccount = "6222", BankUserName = "Li", sumPrice = "50", InvoiceClass = "1" };
            Ok(Post("WithDrawMoney", body));
            // The whole 50 moves to PrepareDrawMoneySum, and both commissions point to one
            // withdrawal row whose PayState is '0'.
            Assert.Equal(50m, Money("select PrepareDrawMoneySum from sms_AgentAccount where OrganizeCode='D1'"));
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_AgentCommission A join sms_AgentWithDraw B on B.RowId=A.WithDrawRowID where B.PayState='0'"));

            // Item2 lists withdrawals: exactly one, pending, with both commissions as its details.
            var records = Ok(Get("api=ProfitRecord&ButtonType=1"));
            var record = records["Item2"].Single();
            Assert.Equal("待处理", (string)record["AuditState"]);
            Assert.Equal(2, record["detaillist"].Count());
            // With ButtonType=2 the commission at index 1 shows the in-progress withdrawal state.
            Assert.Equal("提现中", (string)Ok(Get("api=ProfitHistory&ButtonType=2"))[1]["WithDrawMoneyState"]);

            var draw = (string)record["RowId"];
            // Paying the withdrawal moves 50 into AlreadyDrawMoneySum and sets both commissions to
            // state '2'.
            Ok(Post("WithDrawMoneyPay", new { RowIdList = new[] { new { RowId = draw, OrganizeCode = "D1" } }, PayMoney = "50", sumPrice = "50", PayTime = "2024-05-02" }));
            Assert.Equal(50m, Money("select AlreadyDrawMoneySum from sms_AgentAccount where OrganizeCode='D1'"));
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_AgentCommission where WithDrawMoneyState='2'"));
            // Paying the same withdrawal again is not checked for status, only that
            // AlreadyDrawMoneySum stays at 50 instead of 100.
            Post("WithDrawMoneyPay", new { RowIdList = new[] { new { RowId = draw, OrganizeCode = "D1" } }, PayMoney = "50", sumPrice = "50", PayTime = "2024-05-02" });
            Assert.Equal(50m, Money("select AlreadyDrawMoneySum from sms_AgentAccount where OrganizeCode='D1'"));
        }

        [Fact]
        public void DrawingMoreThanTheAccountAndStatisticsWithoutDateAreRefused()
        {
            // 51 is more than the 50 the account can draw, so the request is refused.
            var body = new { RowIdList = new[] { new { RowId = "R1" } }, sumPrice = "51" };
            Assert.Equal("提现金额不正确,请联系管理员!", Msg(Post("WithDrawMoney", body)));
            // An empty RowIdList is refused with the missing-parameter message, and neither
            // refusal creates a withdrawal row.
            Assert.Equal("缺少参数请联系管理员!", Msg(Post("WithDrawMoney", new { RowIdList = new object[0], sumPrice = "1" })));
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_AgentWithDraw"));

            // Without Date the year statistics are refused.
            Assert.Equal("日期不能为空值!", Msg(Get("api=TransfersapplyStatistics&Type=year")));
            Harness.Exec("insert into psi_transfersapply (BillNo,Organize,TotalMoney,AuditState,BillDate) values ('A1','D1',12,'passed',now()),('A2','D1',5,'wait',now())");
            // Only the passed application A1 counts, so the amount is 12; A2, still in wait, adds
            // nothing.
            Assert.Equal("12.00", (string)Ok(Get("api=TransfersapplyStatistics&Type=year&Date=" + DateTime.Now.Year))["ApplicationAmount"]);
        }
    }
}
