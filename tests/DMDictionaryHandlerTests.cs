/*
 * Tests DMDictionaryHandler, the mall API for consumer self-help and reference data: question tags
 * and FAQs, fault codes, trouble votes, news and pictures, service standards, warranty and
 * extended-warranty dates, and the order form's dictionaries and product list. Every call goes
 * through Get, which adds sign=s so the mall sign check passes, and the constructor resets each
 * table the tests seed. Article writes an announcement tagged tag1 with VisitNumber 2, which the
 * tag search and visit counter checks depend on.
 */
using System;
using System.Linq;
using System.Web;
using Bralera.Web.WebAPI.MallApi;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class DMDictionaryHandlerTests
    {
        /// <summary>
        /// Runs before every test, so each one starts from empty tables.
        /// </summary>
        public DMDictionaryHandlerTests()
        {
            Harness.Clear("sys_code", "sys_faultReason", "sms_Announcement", "sms_TroubleList", "sms_ServiceStandard", "sys_OrganizeAppSettings",
                "sms_SecurityCard", "sms_SecurityProduct", "sms_SecurityContrast", "sms_DeviceRecord", "sms_material", "sms_materialType");
        }

        /// <summary>
        /// sign=s only has to be present; the api and its fields follow in query.
        /// </summary>
        private static Answer Get(string query) => Harness.Get(new DMDictionaryHandler(), "sign=s&" + query);

        /// <summary>
        /// organize and head default to null; CreateDate is now.
        /// </summary>
        private static void Article(string id, string type, string title, string content, string organize = null, string head = null) =>
            Harness.Exec("insert into sms_Announcement (AnnouncementID,AnnouncementType,Title,Content,OrganizeCode,HeadImage,NoticeKeyWords,VisitNumber,CreateDate) values (@0,@1,@2,@3,@4,@5,'tag1|',2,@6)",
                id, type, title, content, organize, head, DateTime.Now);

        [Fact]
        public void ConsumerHelpsHimself()
        {
            // tag2 is disabled, so only tag1's text Filters is expected from GetQuestionTags.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,IsEnable) values ('tag1','NoticeTags','Filters',1),('tag2','NoticeTags','Off',0)");
            // A fault tree E1 > E11 > E111 for brand B1; maintenancecode is expected to return
            // E11's text with E111 as its child.
            Harness.Exec("insert into sys_faultReason (Code,Text,ParentCode,brand,ServiceType,Seq) values ('E1','No water','','B1','118',1),('E11','Pump','E1','B1','118',1),('E111','Replace pump','E11','B1','118',1)");
            // Starting vote counts, IsGood 3 and IsNoGood 0, make the votes below visible.
            Harness.Exec("insert into sms_TroubleList (Brand,Category,Title,IsGood,IsNoGood) values ('B1','C1','Leaks',3,0)");
            Article("Q1", "NormalQuestions", "How to change a filter", "Turn it");

            Assert.Equal("Filters", (string)Get("api=GetQuestionTags").Json["data"].Single()["Text"]);
            var faq = Get("api=myquestions&keywords=filter&QuestionTag=tag1").Json["data"].Single();
            // The FAQ Content comes back form-URL-encoded, the space turned into +.
            Assert.Equal("Turn+it", (string)faq["Content"]);
            var code = Get("api=maintenancecode&brand=B1").Json["data"].Single();
            Assert.Equal("Pump", (string)code["Text"]["Text"]);
            Assert.Equal("E111", (string)code["childrenlist"]["Code"]);

            var trouble = Get("api=GetTroubleList&brand=B1&category=C1").Json["data"].Single();
            // One vote each way raises IsGood from 3 to 4 and IsNoGood from 0 to 1.
            Get("api=GetTroubleIsUsed&IsGood=1&ID=" + trouble["id"]);
            Get("api=GetTroubleIsUsed&IsGood=0&ID=" + trouble["id"]);
            Assert.Equal(4, Harness.Scalar<int>("select IsGood from sms_TroubleList"));
            Assert.Equal(1, Harness.Scalar<int>("select IsNoGood from sms_TroubleList"));
        }

        [Fact]
        public void AQuestionNobodyAskedGetsTheFailure()
        {
            Article("Q1", "NormalQuestions", "How to change a filter", "Turn it");
            // A keyword no article contains answers 406 with the not-found message.
            var answer = Get("api=myquestions&keywords=boiler");
            Assert.Equal(406, answer.Status);
            Assert.Equal("无法查询到关键字内容!", (string)answer.Json["msg"]);
        }

        [Fact]
        public void ConsumerReadsCompanyContent()
        {
            // APPID APP1 maps to organize ORG1, whose picture and introduction articles GetPicList
            // and GetCompanyIntroduce are expected to find.
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo,Organize) values ('APP1','ORG1')");
            Article("N1", "CompanyNews", "New plant", "<img src=\"/upload/image/a.png\">");
            // HeadImage holds two paths split by |; imgs[1] is the second, with ../../Upload/
            // replaced by the image address.
            Article("P1", "Picture", "服务大厅首页轮播图", "hall", "ORG1", "../../Upload/a.jpg|../../Upload/b.jpg");
            Article("I1", "CompanyIntroduce", "About us", "We", "ORG1", "../../Upload/c.jpg");
            Article("S1", "SecurityIntroduce", "Extended warranty", "Two years");
            Article("A1", "AuthorizationAgreement", "Agreement", "Signed");
            // Two standards under the same parent p1 are expected to come back as one entry whose
            // Children are Install and Move.
            Harness.Exec("insert into sms_ServiceStandard (Brand,Category,Type,ServiceType,Code,CodeName,CodeParent,CodeParentName,Title) values " +
                "('B1','C1','1','S','c1','Install','p1','Service','Wall install'),('B1','C1','1','S','c2','Move','p1','Service','Move it')");
            // A type 2 warranty valid through 2030: a 2024 buyDate matches it, a 2031 buyDate
            // matches nothing.
            Harness.Exec("insert into sms_ServiceStandard (Brand,Category,Type,Title,StartDate,EndDate) values ('B1','C1','2','One year','2020-01-01','2030-01-01')");

            var news = Get("api=GetCompanyNews&keywords=plant").Json["data"].Single();
            // Opening the detail rewrites the relative img src to an absolute one and raises
            // VisitNumber from 2 to 3.
            var detail = Get("api=GetNewsDetail&AnnouncementID=" + news["AnnouncementID"]).Json["data"];
            Assert.Equal("<img src=\"http://127.0.0.1:8080/image/image/a.png\">", (string)detail["Content"]);
            Assert.Equal(3, Harness.Scalar<int>("select VisitNumber from sms_Announcement where AnnouncementID='N1'"));

            var pictures = Get("api=GetPicList&APPID=APP1&Type=ServiceIndex").Json["data"];
            Assert.Equal("http://127.0.0.1:8080/image/b.jpg", (string)pictures["imgs"][1]);
            Assert.Equal("About us", (string)Get("api=GetCompanyIntroduce&APPID=APP1").Json["data"]["title"]);
            Assert.Equal("Two years", (string)Get("api=GetSecurityIntroduce").Json["data"]["content"]);
            Assert.Equal("Signed", (string)Get("api=GetAuthorizationAgreement").Json["data"].Single()["Content"]);

            var standard = Get("api=GetServiceStandard&brand=B1&type=C1&serviceType=S&keyValue=").Json["data"].Single();
            Assert.Equal(new[] { "Install", "Move" }, standard["Children"].Select(c => (string)c["CodeName"]).ToArray());
            Assert.Equal("One year", (string)Get("api=GetWarrantyPolicy&brand=B1&type=C1&buyDate=2024-05-01").Json["data"].Single()["Title"]);
            Assert.Empty(Get("api=GetWarrantyPolicy&brand=B1&type=C1&buyDate=2031-05-01").Json["data"]);
            Assert.Equal("Bralera Service", (string)Get("api=GetConfig").Json["data"]["webname"]);
        }

        /// <summary>
        /// Runs once per RepairCode: with 0 the extra days count from the device's BuyDate, with 1
        /// from today.
        /// </summary>
        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void ExtendedWarrantyRunsFromTheBuyDateOrFromToday(string repairCode)
        {
            var bought = DateTime.Today.AddDays(-365);
            // ExtendYearName holds the extension in days, 730 here.
            Harness.Exec("insert into sms_SecurityProduct (Number,ExtendYearName,RepairCode) values ('SP1',730,@0)", repairCode);
            // CARD2 has no product, so its request fails with the no-range message.
            Harness.Exec("insert into sms_SecurityCard (CardNumber,ProductID) values ('CARD1','SP1'),('CARD2',NULL)");
            // Model is a comma list; D1's model M2 and D2's M1 are both in it.
            Harness.Exec("insert into sms_SecurityContrast (ProductID,Model) values ('SP1','M1,M2')");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,Model,BuyDate) values ('D1','M2',@0)", bought);

            var data = Get("api=GetSecurityDate&CardNumber=CARD1&DeviceNo=D1").Json["data"];
            Assert.Equal("1", (string)data["status"]);
            // Example: bought 365 days ago, RepairCode 0 gives BuyDate + 730, 365 days from today;
            // RepairCode 1 gives today + 730.
            var expected = repairCode == "0" ? bought.AddDays(730) : DateTime.Now.AddDays(730);
            Assert.Equal(expected.ToString("yyyy-MM-dd"), (string)data["date"]);
            Harness.Exec("insert into sms_material (MaterialCode,LimitedTime) values ('P1',400)");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ProductCode,Model,BuyDate) values ('D2','P1','M1',@0)", bought);
            // D2's product has LimitedTime 400, so the expected date is BuyDate + 400 + 730, 765
            // days from today, for either RepairCode.
            Assert.Equal(bought.AddDays(400 + 730).ToString("yyyy-MM-dd"), (string)Get("api=GetSecurityDate&CardNumber=CARD1&DeviceNo=D2").Json["data"]["date"]);

            Assert.Equal("该卡号不存在!", (string)Get("api=GetSecurityDate&CardNumber=NONE&DeviceNo=D1").Json["msg"]);
            Assert.StartsWith("该卡号未指定延保范围", (string)Get("api=GetSecurityDate&CardNumber=CARD2&DeviceNo=D1").Json["msg"]);
            // Missing DeviceNo, unknown card and card without product each have their own message.
            Assert.Equal("设备编码不能为空!", (string)Get("api=GetSecurityDate&CardNumber=CARD1").Json["msg"]);
        }

        [Fact]
        public void OrderFormLoadsDictionariesAndPriceList()
        {
            // T1 hangs under 618, the EquipmentType of every seeded material; T11 and ST11 are its
            // and ST1's children.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,ParentCode,IsEnable,PicUrl,Seq) values " +
                "('T1','EquipmentType','Purifiers','618',1,'/p.png',1),('T11','EquipmentType','Under sink','T1',1,null,1)," +
                "('ST1','ServiceType','Install',null,1,'/Upload/i.png',1),('ST11','ServiceType','Wall','ST1',1,null,2),('PR1','Priority','High',null,1,null,1)");
            Harness.Exec("insert into sms_materialType (MaterialType,MaterialTypeName) values ('MT1','Brand one')");
            // P3 is disabled, so the product list counts two without a Title.
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,Model,EquipmentType,IsEnable,SalePrice) values " +
                "('P1','Purifier','X1','618',1,99.5),('P2','Filter','Filter','618',1,10),('P3','Purifier','X2','618',0,5)");

            var catalog = Get("api=WorkOrderCataLog").Json["data"]["data"].Single();
            // A plain /p.png is resolved under /admin/, while ServiceType's /Upload/i.png is
            // resolved under /image/.
            Assert.Equal("http://127.0.0.1:8080/admin/p.png", (string)catalog["PicUrl"]);
            var click = Get("api=WorkOrderCataLogClick&Code=T1").Json["data"];
            Assert.Equal("Under sink", (string)click["list"].Single()["text"]);
            Assert.Equal("T11", (string)Get("api=WorkOrderSmallCataLogClick&Code=T1").Json["data"]["data"].Single()["value"]);

            var codes = Get("api=WorkOrderSysCode").Json["data"];
            Assert.Equal("http://127.0.0.1:8080/image/i.png", (string)codes["ServiceType"].Single()["PicUrl"]);
            Assert.Equal("Brand one", (string)codes["brand"].Single()["text"]);
            Assert.Equal("High", (string)codes["AccidentTime"].Single()["text"]);

            // Title Purif matches only P1 and is shown as Name(Model).
            var products = Get("api=WorkOrderGetProduct&Title=" + HttpUtility.UrlEncode("Purif")).Json["data"]["data"];
            Assert.Equal("Purifier(X1)", (string)products.Single()["text"]);
            Assert.Equal(2, Get("api=WorkOrderGetProduct").Json["data"]["data"].Count());
        }

        [Fact]
        public void PostStubsAnswerNothing()
        {
            // POST routes of this handler answer an empty body.
            var answer = Harness.Post(new DMDictionaryHandler(), "", "api=login&sign=s");
            Assert.Equal("", answer.Body);
        }
    }
}
