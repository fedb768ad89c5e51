/*
 * Exercises the IOTHandler mall API against two shops whose appids map to organizations. Each test
 * starts from freshly seeded rows: ORG1 owns three materials, of which only two are flagged for
 * mall use, and ORG2 owns one. Calls are signed through the helper Get, while unsigned and import
 * calls build their query strings by hand.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Tests in the "db" collection do not run in parallel, so they do not clear each other's
    /// shared tables.
    /// </summary>
    [Collection("db")]
    public class IOTHandlerTests
    {
        public IOTHandlerTests()
        {
            Harness.Clear("sys_organize", "sys_OrganizeAppSettings", "sms_material", "sms_IOT_DeviceRenewReminder");
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName) values ('ORG1','Shop one'),('ORG2','Shop two')");
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo,Organize) values ('APP1','ORG1'),('APP2','ORG2')");
            // M1 is dated a day earlier than the others. M3 has IsMallUsed 0, and M4 belongs to
            // ORG2.
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,OrganizeCode,Pic,Introduce,IsEnable,IsMallUsed,Deleted,UpdateDate) values " +
                "('M1','Purifier','ORG1','/Upload/p/a.jpg','<img src=\"/upload/x.png\">',1,1,0,@0),('M2','Tap','ORG1',null,null,1,1,0,@1)," +
                "('M3','Hidden','ORG1',null,null,1,0,0,@1),('M4','Other shop','ORG2',null,null,1,1,0,@1)", DateTime.Now.AddDays(-1), DateTime.Now);
        }

        /// <summary>
        /// The sign is computed by IntegralShopHandlerTests.Sign over the same pairs that go into
        /// the query.
        /// </summary>
        private static Answer Get(string api, params string[] pairs) =>
            Harness.Get(new IOTHandler(), "api=" + api + string.Concat(pairs.Select(p => "&" + p)) + "&sign=" + IntegralShopHandlerTests.Sign(pairs));

        [Fact]
        public void MerchantMallShowsItsCatalogue()
        {
            Assert.Equal("Shop one", (string)Get("GetOrganizeSetting", "appid=APP1").Json["data"]["OrganizeName"]);
            var list = Get("GetProductList", "appid=APP1").Json["data"];
            // Only ORG1's mall-used items come back, newest UpdateDate first, so M2 (today) comes
            // before M1 (yesterday) and M3 and M4 are left out.
            Assert.Equal(new[] { "M2", "M1" }, list.Select(p => (string)p["MaterialCode"]).ToArray());
            // The stored "/Upload/p/a.jpg" comes back as this absolute image URL, keeping the
            // double slash.
            Assert.Equal("http://127.0.0.1:8080/image//p/a.jpg", (string)list[1]["Pic"]);
            var detail = Get("GetProductDetail", "MaterialCode=M1").Json["data"];
            Assert.Equal("<img src=\"http://127.0.0.1:8080/image/x.png\">", (string)detail["Introduce"]);
            Assert.Equal("产品不存在", (string)Get("GetProductDetail", "MaterialCode=M9").Json["msg"]);
        }

        [Fact]
        public void UnsignedCallsAreRefused()
        {
            foreach (var query in new[] { "api=GetOrganizeSetting&appid=APP1", "api=GetProductList&appid=APP1", "api=GetProductDetail&MaterialCode=M1" })
            {
                // The literal sign "s" is not a valid signature for this handler, so every api
                // answers 403.
                var answer = Harness.Get(new IOTHandler(), query + "&sign=s");
                Assert.Equal(403, answer.Status);
                Assert.Equal("Verification Fail!", (string)answer.Json["msg"]);
            }
        }

        [Fact]
        public void ProductWithoutCodeIsRefusedOnce()
        {
            // An empty MaterialCode is refused with 404 and this message.
            var answer = Get("GetProductDetail", "MaterialCode=");
            Assert.Equal(404, answer.Status);
            Assert.Equal("产品编码不能为空", (string)answer.Json["msg"]);
        }

        [Fact]
        public void ImportsSitInTheUnreachedPostSwitch()
        {
            // A JSON POST to ImportDeviceAlarms produces an empty body and writes no reminder
            // rows.
            var answer = Harness.Post(new IOTHandler(), "api=ImportDeviceAlarms&sign=s", "{\"data\":[{\"DeviceNo\":\"D1\"}]}", "application/json");
            Assert.Equal("", answer.Body);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_IOT_DeviceRenewReminder"));
        }
    }
}
