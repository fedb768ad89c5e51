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
                "sms_Consumer", "sms_ConsumerAddress", "sms_InterestedConsumer", "app_error_log");
            Harness.Exec("insert into sys_user (UserCode,UserId,UserName,OrganizeCode,IsEnable) values (@0,@0,'HQ man','HQ',1),(@1,@1,'Dealer','D1',1)", Hq, Dealer);
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,UperOrganize) values ('HQ','Head office',''),('D1','Dealer one','HQ')");
            Harness.Exec("insert into sys_warehouse (WarehouseCode,WarehouseName,ParentCode) values ('WH','HQ store',null),('WD','Dealer store','WH')");
            Harness.Exec("insert into sys_warehouseOrganizeMap (WarehouseCode,OrganizeCode) values ('WH','HQ'),('WD','D1')");
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,SalePrice,Deleted,IsEnable) values ('M1','Filter',10,0,1)");
            Harness.Exec("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values ('WH','M1',5)");
        }

        static Answer Post(string key, object body, string token = null) =>
            Harness.Post(new AgentHandler(), "api=" + key + (token == null ? "" : "&token=" + token), JObject.FromObject(body).ToString(), "application/json");
        static Answer Get(string query) => Harness.Get(new AgentHandler(), query);
        static int Stock(string warehouse) => Harness.Scalar<int?>("select StockNum from wsi_warehouseStock where WarehouseCode=@0 and MaterialCode='M1'", warehouse) ?? 0;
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
        }
    }
}
