/*
 * Tests the points-mall handler against four goods and one carousel announcement, which the
 * constructor writes fresh for each test. Requests are signed the way the handler's parameter
 * check expects. Get appends the signed pairs and their sign after the unsigned api part. One test
 * sends a sign computed over different pairs and expects a 403.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Bralera.Web.WebAPI.MallApi;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class IntegralShopHandlerTests
    {
        /// <summary>
        /// G4 is disabled and G3 is of type T2, which leaves G1 and G2 for the T1 listing that the
        /// browse test expects to total 2.
        /// </summary>
        public IntegralShopHandlerTests()
        {
            Harness.Clear("sms_SellProducts", "sms_Announcement");
            Harness.Exec("insert into sms_Announcement (AnnouncementID,AnnouncementType,HeadImage) values ('T1','ShopTurnPic','../../Upload/a.jpg|../../Upload/b.jpg')");
            Harness.Exec("insert into sms_SellProducts (ProductsNo,ProductsName,ProductsType,Integral,IsEnable,Seq,Introduce) values " +
                "('G1','Cup','T1',100,1,2,'A cup'),('G2','Towel','T1',50,1,1,'Soft'),('G3','Kettle','T2',900,1,3,null),('G4','Old','T1',1,0,4,null)");
        }

        /// <summary>The sign MallBaseHandler.checkParam expects: MD5 of the sorted key=value pairs and the secret.</summary>
        internal static string Sign(params string[] pairs)
        {
            // The key is the text before the first '='. Pairs are cloned so the caller's array
            // keeps its order.
            var keys = pairs.Select(p => p.Split('=')[0]).ToArray();
            var sorted = (string[])pairs.Clone();
            // Sorting keys reorders the cloned pairs alongside them, using the default culture
            // string comparison. For example, 'b=1','a=2' becomes 'a=2b=1' before the secret
            // string is appended.
            Array.Sort(keys, sorted, Comparer.Default);
            // The digest is written as lowercase hex, two characters per byte, 32 in all.
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(sorted) + "SIGN_SECRET_PLACEHOLDER")).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The api name stays outside the signature. With no signed pairs the joined part is empty
        /// and the query holds a double '&amp;'.
        /// </summary>
        private static Answer Get(string query, params string[] signed) =>
            Harness.Get(new IntegralShopHandler(), query + "&" + string.Join("&", signed) + "&sign=" + Sign(signed));

        [Fact]
        public void ConsumerBrowsesThePointsMall()
        {
            var pictures = Get("api=GetProductsPictureList").Json["data"];
            // The second picture is expected to be b.jpg, the second path in HeadImage, under the
            // image URL base.
            Assert.Equal("http://127.0.0.1:8080/image/b.jpg", (string)pictures[1]);
            var page = Get("api=GetProductsList", "pageSize=1", "pageNum=2", "Type=T1").Json["data"];
            // total counts every matching row, 2, while rows holds only page 2 of size 1. Cup
            // comes second because Towel has the lower Seq.
            Assert.Equal("2", (string)page["total"]);
            Assert.Equal("Cup", (string)page["rows"].Single()["ProductsName"]);
            Assert.Equal("Soft", (string)Get("api=GetProductsDetailInfo", "ProductsNo=G2").Json["data"]["Introduce"]);
        }

        [Fact]
        public void AWrongSignIsRefused()
        {
            // The sign covers ProductsNo=G1 while the request sends G2, so the digests differ.
            var answer = Harness.Get(new IntegralShopHandler(), "api=GetProductsDetailInfo&ProductsNo=G2&sign=" + Sign("ProductsNo=G1"));
            Assert.Equal(403, answer.Status);
            Assert.Equal("Verification Fail!", (string)answer.Json["msg"]);
        }
    }
}
