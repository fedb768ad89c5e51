/*
 * Tests ServiceExternalHandler, the endpoint an external system uses to push materials, warehouse
 * stock and work-order results and to pull work orders. Pushes are JSON bodies signed by Body.
 * Pulls pass a sign in the query string. Each push, whether accepted or refused, is expected to
 * leave a row in app_posterror_log. Every test begins from cleared tables.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class ServiceExternalHandlerTests
    {
        public ServiceExternalHandlerTests()
        {
            Harness.Clear("sms_WorkOrder", "sms_Consumer", "sms_WorkOrderProducts", "sms_WorkOrderInfo", "sms_material", "psi_StockCheck", "app_posterror_log", "sms_serviceLog", "sys_code");
        }

        /// <summary>A signed body: the fields, NonceStr, TimeStamp and the sign MallKingDeeBaseHandler.checkSign expects.</summary>
        private static string Body(JObject fields, string nonce = "abcdefgh", long? stamp = null)
        {
            // NonceStr and TimeStamp are set before signing, so both are part of the signed pairs;
            // a caller's nonce or stamp replaces the defaults.
            fields["NonceStr"] = nonce;
            fields["TimeStamp"] = (stamp ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds()).ToString();
            // JsonData and sign are left out of the signature; arrays are signed as compact JSON
            // text, other values as their plain string.
            var pairs = fields.Properties().Where(p => p.Name != "JsonData" && p.Name != "sign")
                .Select(p => new[] { p.Name, p.Value.Type == JTokenType.Array ? p.Value.ToString(Formatting.None) : p.Value.ToString() }).ToArray();
            var keys = pairs.Select(p => p[0]).ToArray();
            // Array.Sort with keys and items reorders the pairs by key, using Comparer.Default,
            // which compares strings in the current culture.
            Array.Sort(keys, pairs, Comparer.Default);
            using (var md5 = MD5.Create())
                fields["sign"] = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("&", pairs.Select(p => p[0] + "=" + p[1])) + "API_SECRET_PLACEHOLDER")).Select(b => b.ToString("x2")));
            return fields.ToString(Formatting.None);
        }

        /// <summary>
        /// The api goes in the query string and the signed body is posted as application/json; the
        /// reply body is parsed as JSON.
        /// </summary>
        private static JObject Post(string api, string body) => JObject.Parse(Harness.Post(new ServiceExternalHandler(), "api=" + api, body, "application/json").Body);

        /// <summary>
        /// Every material field is sent, with empty strings for the optional ones; only SalePrice
        /// varies.
        /// </summary>
        private static JObject Material(string price) => new JObject
        {
            ["CompanyCode"] = "ORG1", ["FactoryCode"] = "M1", ["MaterialName"] = "Purifier", ["Model"] = "X1", ["Unit"] = "pc",
            ["SalePrice"] = price, ["EquipmentType"] = "618", ["LimitedTime"] = "365", ["UsedBrand"] = "", ["CostPrice"] = "", ["UsedType"] = "", ["Specifications"] = ""
        };

        [Fact]
        public void ExternalSystemPushesMaterialsAndStock()
        {
            Assert.Equal("操作成功", (string)Post("UpdateMaterialInfo", Body(Material("99.5")))["msg"]);
            // A second push for the same FactoryCode replaces the sale price (120, not 99.5)
            // instead of adding a material.
            Assert.Equal("操作成功", (string)Post("UpdateMaterialInfo", Body(Material("120")))["msg"]);
            Assert.Equal(120m, Harness.Scalar<decimal>("select SalePrice from sms_material where MaterialCode='M1'"));

            var stock = new JObject { ["Stock"] = JArray.Parse("[{\"MaterialCode\":\"M1\",\"Num\":5},{\"MaterialCode\":\"M2\",\"Num\":2}]"), ["WarehouseCode"] = "WH1", ["BillNo"] = "KB1" };
            Assert.Equal("操作成功", (string)Post("UpdateWarehouseStock", Body(stock))["msg"]);
            // Both stock lines are stored under BillNo KB1, so the sum is 5 + 2 = 7.
            Assert.Equal(7m, Harness.Scalar<decimal>("select sum(Num) from psi_StockCheck where BillNo='KB1' and WarehouseCode='WH1'"));
            // There are three successful pushes: two material pushes and one stock push.
            Assert.Equal(3, Harness.Scalar<int>("select count(*) from app_posterror_log where targetpage like 'MallKingDeeBaseHandler.POST.%' and Response like '%操作成功%'"));
        }

        [Fact]
        public void PushesWithABadSignNonceOrTimeAreRefused()
        {
            var body = JObject.Parse(Body(Material("99.5")));
            // Changing SalePrice after signing breaks the sign.
            body["SalePrice"] = "1";
            Assert.Equal("Verification Fail!", (string)Post("UpdateMaterialInfo", body.ToString(Formatting.None))["msg"]);
            // A 3-character nonce is refused, while the default 8-character one passes.
            Assert.Equal("NonceStr长度异常", (string)Post("UpdateMaterialInfo", Body(Material("1"), "abc"))["msg"]);
            // A timestamp 600 seconds old is refused as expired.
            Assert.Equal("timeStamp 已失效!", (string)Post("UpdateMaterialInfo", Body(Material("1"), stamp: DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 600))["msg"]);
            var missing = Material("1");
            missing.Remove("Model");
            // A missing required field is reported by name once the sign checks pass.
            Assert.Equal("Model不可为空", (string)Post("UpdateMaterialInfo", Body(missing))["msg"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_material"));
            // None of the four refusals writes a material, yet each one is logged.
            Assert.Equal(4, Harness.Scalar<int>("select count(*) from app_posterror_log"));
        }

        [Fact]
        public void ExternalSystemExchangesWorkOrders()
        {
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name) values ('C1','Chen')");
            Harness.Exec("insert into sys_code (Code,CodeType,Text) values ('617','Status','Open')");
            // WO2 was created three days ago, so a begindate of today leaves only WO1 in the list.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,FactoryWO,ConsumerID,Status,CreateDate) values ('WO1','F1','C1','617',@0),('WO2','F2','C1','617',@1)", DateTime.Now, DateTime.Now.AddDays(-3));
            Harness.Exec("insert into sms_WorkOrderProducts (BillNo,GoodNo,Name) values ('WO1','M1','Purifier')");
            Harness.Exec("insert into sms_material (MaterialCode,Pic) values ('M1','/Upload/m1.jpg')");
            Harness.Exec("insert into sms_WorkOrderInfo (WorkOrderID,Title) values ('WO1','Photo')");

            var list = JObject.Parse(Harness.Get(new ServiceExternalHandler(), "api=GetWorkorder&sign=SIGN_KEY_PLACEHOLDER&begindate=" + DateTime.Today.ToString("yyyy-MM-dd")).Body)["data"];
            var order = list.Single();
            // Status code 617 is answered as its sys_code text.
            Assert.Equal("Open", (string)order["Workorder"]["Status"]);
            // The picture path's /Upload prefix is replaced by an image base URL, which leaves a
            // double slash.
            Assert.Equal("http://127.0.0.1:8080/image//m1.jpg", (string)order["ProductService"].Single()["ProductPic"]);
            Assert.Equal("Photo", (string)order["ProductInfoService"].Single()["Title"]);
            // A GET with a wrong sign answers 403.
            Assert.Equal(403, Harness.Get(new ServiceExternalHandler(), "api=GetWorkorder&sign=nope").Status);

            // JsonData.WorkOrderID carries the external number F1, which matches WO1 through
            // FactoryWO; JsonData itself is not signed.
            var push = new JObject { ["JsonData"] = new JObject { ["WorkOrderID"] = "F1", ["Remark"] = "done" } };
            Assert.Equal("操作成功", (string)Post("SynWorkorder", Body(push))["msg"]);
            Assert.Equal("206", Harness.Scalar<string>("select Status from sms_WorkOrder where WorkOrderID='WO1'"));
            Assert.Equal("外部系统同步:done", Harness.Scalar<string>("select Remark from sms_serviceLog where WorkOrderID='WO1'"));
            // A second push of the same order is refused as already pushed, and the status stays
            // 206.
            Assert.Equal("该单号已经推送，请误重复推送!", (string)Post("SynWorkorder", Body(push))["msg"]);
            // Both SynWorkorder calls, the accepted one and the refused one, are logged under the
            // same page name.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from app_posterror_log where targetpage='SyncWorkOrderStauts'"));
        }
    }
}
