/*
 * Tests SellRegulationHandler, which lists money-storage plans on sale, attaches them to a work
 * order and removes them. The constructor signs in and seeds one work order and three plans:
 * audited and current, unaudited, and audited but expired. Only the first plan is ever listed or
 * attachable. Submit URL-encodes a JSON array of plans, and Remove posts a single storage number.
 */
using System;
using System.Web;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class SellRegulationHandlerTests
    {
        private readonly string token;

        public SellRegulationHandlerTests()
        {
            Harness.Clear("sms_WorkOrder", "sms_MoneyStorage", "sms_WorkOrderMoneyStorage");
            token = Harness.SignIn("13900000101", "P101");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID) values (@0)", "WO-SR-1");
            // The day arguments are offsets from now: MS-1 runs from yesterday to 30 days ahead,
            // while MS-OLD ended 30 days ago.
            Plan("MS-1", "已审核", -1, 30);
            Plan("MS-DRAFT", "未审核", -1, 30);
            Plan("MS-OLD", "已审核", -60, -30);
        }

        private static void Plan(string no, string audit, int startDays, int endDays)
        {
            Harness.Exec("insert into sms_MoneyStorage (StorageNo,StorageName,PrestoreAmount,InterestsMoney,AuditState,StartDate,EndDate) values (@0,@1,@2,@3,@4,@5,@6)",
                no, "plan " + no, 100m, 50m, audit, DateTime.Now.AddDays(startDays), DateTime.Now.AddDays(endDays));
        }

        private Answer Submit(string workOrder, string json) =>
            Harness.Post(new SellRegulationHandler(), "", "api=SubmitStorage&token=" + token + "&WorkOrderID=" + workOrder + "&MoneyStorage=" + HttpUtility.UrlEncode(json));

        private Answer Remove(string workOrder, string storageNo) =>
            Harness.Post(new SellRegulationHandler(), "", "api=DeleteStorage&token=" + token + "&WorkOrderID=" + workOrder + "&StorageNo=" + storageNo);

        private static int Attached(string workOrder) =>
            Harness.Scalar<int>("select count(*) from sms_WorkOrderMoneyStorage where WorkOrderID=@0", workOrder);

        [Fact]
        public void ListAttachAndRemoveAPlan()
        {
            var list = Harness.Get(new SellRegulationHandler(), "api=GetMoneyStorage&token=" + token).Json;
            Assert.Equal("1", (string)list["status"]);
            var plans = list["data"];
            Assert.Single(plans);
            Assert.Equal("MS-1", (string)plans[0]["StorageNo"]);
            // TotalMoney is PrestoreAmount plus InterestsMoney, 100 + 50 = 150; it comes back as a
            // string, hence the parse.
            Assert.Equal(150m, decimal.Parse((string)plans[0]["TotalMoney"]));

            var submit = Submit("WO-SR-1", "[{\"StorageNo\":\"MS-1\"}]");
            Assert.Equal("1", (string)submit.Json["status"]);
            var sold = new Bralera.Models.sms_MoneyStorageService().GetWorkOrderSaleMoneyStorage("WO-SR-1");
            Assert.Equal("plan MS-1", (string)Assert.Single(sold).StorageName);
            Assert.Equal(150m, (decimal)sold[0].TotalMoney);

            // A plain string array is accepted as well as objects, and submitting an already
            // attached plan again still leaves one row.
            Assert.Equal("1", (string)Submit("WO-SR-1", "[\"MS-1\"]").Json["status"]);
            Assert.Equal(1, Attached("WO-SR-1"));

            var remove = Remove("WO-SR-1", "MS-1");
            Assert.Equal("1", (string)remove.Json["status"]);
            Assert.Equal(0, Attached("WO-SR-1"));
        }

        [Fact]
        public void SubmitToAnUnknownWorkOrderIsRefused()
        {
            var answer = Submit("WO-NONE", "[{\"StorageNo\":\"MS-1\"}]");
            Assert.Equal(501, answer.Status);
            Assert.Equal("工单信息异常!", (string)answer.Json["msg"]);
            Assert.Equal(0, Attached("WO-NONE"));
        }

        [Theory]
        [InlineData("MS-DRAFT")]
        [InlineData("MS-OLD")]
        [InlineData("MS-NONE")]
        public void APlanNotOnSaleAttachesNothing(string storageNo)
        {
            // A good plan followed by a bad one attaches neither, so the submit is refused as a
            // whole, not per plan.
            var answer = Submit("WO-SR-1", "[{\"StorageNo\":\"MS-1\"},{\"StorageNo\":\"" + storageNo + "\"}]");
            Assert.Equal("工单信息异常!", (string)answer.Json["msg"]);
            Assert.Equal(0, Attached("WO-SR-1"));
        }

        [Fact]
        public void RemovingAPlanNotOnTheWorkOrderFails()
        {
            // A plan that is not attached answers 500, while an unknown work order answers the
            // work-order error instead.
            var notThere = Remove("WO-SR-1", "MS-1");
            Assert.Equal(500, notThere.Status);
            Assert.Equal("删除出错!", (string)notThere.Json["msg"]);

            var unknownOrder = Remove("WO-NONE", "MS-1");
            Assert.Equal("工单信息异常!", (string)unknownOrder.Json["msg"]);
        }
    }
}
