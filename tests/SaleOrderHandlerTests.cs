/*
 * Tests the SubmitOrder api of SaleOrderHandler and the home-company lookup on sys_organize.
 * SubmitOrder turns a work order's materials and attached money-storage plans into a sales order.
 * Each test starts from an organize tree and one work order WO-SO-1 that has two materials and one
 * plan. Submit signs in at a chosen organize and always posts the same pay fields. The tests check
 * the answered bill and the rows it writes, that a repeat submit answers the existing bill, and
 * the refusals for an organize with no home company and for an unknown work order.
 */
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so this class's clearing and
    /// seeding never interleaves with the other "db" classes.
    /// </summary>
    [Collection("db")]
    public class SaleOrderHandlerTests
    {
        public SaleOrderHandlerTests()
        {
            // xUnit builds a new instance for each test, so this clear-and-seed runs before every
            // test.
            Harness.Clear("sms_WorkOrder", "sms_WorkOrderMaterials", "sms_MoneyStorage", "sms_WorkOrderMoneyStorage", "psi_salesOrder", "psi_salesOrderGoods", "sys_organize");
            // company C1 > branch C1-01 (no point) > service point P1 > sub point P1-1
            Organize("C1", "Company One", "0", null, false);
            Organize("C1-01", "Branch", "C1", null, false);
            Organize("P1", "Point One", "C1-01", "03", true);
            Organize("P1-1", "Sub Point", "P1", "02", false);
            // The parent "X" of P9 is not in the table, so nothing sits above it; the lookup
            // returns null and SubmitOrder answers 406.
            Organize("P9", "Orphan Point", "X", "03", true);
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,ConsumerID) values (@0,@1)", "WO-SO-1", "C-1");
            Harness.Exec("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Name,Num,UnitPrice,Money) values (@0,@1,@2,@3,@4,@5)", "WO-SO-1", "M-1", "Filter", 2, 30m, 60m);
            // This zero-quantity material does not appear in the bill: the bill has two goods, M-1
            // and the plan MS-1.
            Harness.Exec("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Name,Num,UnitPrice,Money) values (@0,@1,@2,@3,@4,@5)", "WO-SO-1", "M-2", "Unused", 0, 10m, 0m);
            Harness.Exec("insert into sms_MoneyStorage (StorageNo,StorageName) values (@0,@1)", "MS-1", "Plan");
            // Only PrestoreAmount counts toward the bill: TotalMoney 160 = material 60 + prestore
            // 100, and the 50 of interest is left out.
            Harness.Exec("insert into sms_WorkOrderMoneyStorage (WorkOrderID,StorageNo,PrestoreAmount,InterestsMoney) values (@0,@1,@2,@3)", "WO-SO-1", "MS-1", 100m, 50m);
        }

        private static void Organize(string code, string name, string parent, string netPointType, bool point) =>
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,ParentCode,NetPointType,IsServicePoint) values (@0,@1,@2,@3,@4)", code, name, parent, netPointType, point);

        private static Answer Submit(string organize, string workOrder)
        {
            var token = Harness.SignIn("13900000201", organize);
            // StoreMoney 160.5 is saved as the order's PayMoeny, apart from the computed
            // TotalMoney of 160.
            return Harness.Post(new SaleOrderHandler(), "", "api=SubmitOrder&token=" + token + "&WorkOrderID=" + workOrder
                + "&PayBillNo=PAY-1&PayType=cash&IsUse=0&StoreMoney=160.5");
        }

        private static int Orders() => Harness.Scalar<int>("select count(*) from psi_salesOrder");

        [Fact]
        public void SubmitOrderCreatesTheSalesOrderAndAnswersTheBill()
        {
            var answer = Submit("P1", "WO-SO-1");
            Assert.Equal("1", (string)answer.Json["status"]);
            var bill = answer.Json["data"];
            var billNo = (string)bill["BillNo"];
            Assert.StartsWith("XS", billNo);
            // P1's parent C1-01 is not a service point, so it is the nearest company above P1.
            Assert.Equal("C1-01", (string)bill["CompanyCode"]);
            Assert.Equal("Point One", (string)bill["OrganizeName"]);
            Assert.Equal(160m, (decimal)bill["TotalMoney"]);
            Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)bill["Goods"]).Count);
            Assert.Equal("M-1", (string)bill["Goods"][0]["ProductCode"]);
            Assert.Equal("MS-1", (string)bill["Goods"][1]["ProductCode"]);

            Assert.Equal(160.5m, Harness.Scalar<decimal>("select PayMoeny from psi_salesOrder where BillNo=@0 and PayBillNo=@1 and WorkOrderID=@2", billNo, "PAY-1", "WO-SO-1"));
            Assert.Equal(billNo, Harness.Scalar<string>("select SaleOrderNum from sms_WorkOrder where WorkOrderID=@0", "WO-SO-1"));
        }

        [Fact]
        public void ASecondSubmitAnswersTheSameBillAndWritesNothing()
        {
            var first = (string)Submit("P1", "WO-SO-1").Json["data"]["BillNo"];
            var again = Submit("P1", "WO-SO-1");
            Assert.Equal("1", (string)again.Json["status"]);
            Assert.Equal(first, (string)again.Json["data"]["BillNo"]);
            Assert.Equal(1, Orders());
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from psi_salesOrderGoods"));
        }

        [Fact]
        public void AnEngineerWithoutHomeCompanyIsRefused()
        {
            var answer = Submit("P9", "WO-SO-1");
            Assert.Equal(406, answer.Status);
            Assert.Equal("工程师信息异常,请确认后再试!", (string)answer.Json["msg"]);
            Assert.Equal(1, Orders()); // the order is created before the company lookup (handler's order)
        }

        [Fact]
        public void AnUnknownWorkOrderIsASystemError()
        {
            // P1-1 resolves to home company C1-01, so the error comes only from the unknown work
            // order, and no order row is left.
            var answer = Submit("P1-1", "WO-NONE");
            Assert.Equal("系统错误,稍后再试!", (string)answer.Json["msg"]);
            Assert.Equal(0, Orders());
        }

        [Fact]
        public void HomeCompanyIsTheNearestOrganizeAboveThePoints()
        {
            var organizes = new Bralera.Models.sys_organizeService();
            // P1-1 climbs to P1, which is a point, and then to C1-01, which is not, so the answer
            // is C1-01; C1 is not a point and answers itself; an unknown code answers null.
            Assert.Equal("C1-01", organizes.GetHomeCompanyOrgnazie("P1-1").OrganizeCode);
            Assert.Equal("C1", organizes.GetHomeCompanyOrgnazie("C1").OrganizeCode);
            Assert.Null(organizes.GetHomeCompanyOrgnazie("P9"));
            Assert.Null(organizes.GetHomeCompanyOrgnazie("NOPE"));
        }
    }
}
