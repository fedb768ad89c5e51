/*
 * Tests the technician-facing platform handler using a token from Harness.SignIn for worker W100
 * in ORG01. Before each test the constructor clears orders, notices and codes, and resets W100's
 * password to 'old' so the password test starts from a known value. The tests cover the
 * home-screen counts, the password and name changes with their refusal messages, and code lists
 * loaded by type.
 */
using System.Linq;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class PlatformHandlerTests
    {
        /// <summary>
        /// A single sign-in token, reused by every request in the test.
        /// </summary>
        private readonly string token;

        public PlatformHandlerTests()
        {
            token = Harness.SignIn("W100", "ORG01");
            Harness.Clear("sms_WorkOrder", "sms_Announcement", "sys_code");
            Harness.Exec("update sms_worker set Password='old' where WorkerCode='W100'");
        }

        [Fact]
        public void HomeScreenCountsOrdersAndNotices()
        {
            // Orders are counted by the technician's code (WorkerCode), as every handler writes WorkerID.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,WorkerID,Status) values ('WO1','W100','731'),('WO2','W100','731'),('WO3','W100','613'),('WO4','NW100','731'),('WO5','W100','617')");
            // The notice table was cleared, so these three rows give a noticeCount of 3.
            Harness.Exec("insert into sms_Announcement (Title) values ('a'),('b'),('c')");
            var home = Harness.Get(new PlatformHandler(), "api=GetMyHomeData&token=" + token).Json["data"];
            // WO1 and WO2 belong to W100 with status 731, giving receiveCount 2. WO4 also has 731
            // but belongs to NW100, so it is left out. WO3 with 613 gives dealCount 1, and WO5
            // counts in neither.
            Assert.Equal("{\"receiveCount\":2,\"dealCount\":1,\"noticeCount\":3}", home.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Form fields go in the POST body, while the api name and token stay in the query.
        /// </summary>
        private Answer Password(string fields) => Harness.Post(new PlatformHandler(), "api=ResetPassword&token=" + token, fields);

        [Fact]
        public void UserChangesHisPasswordAndName()
        {
            // The first three calls are refused in turn: no new password, a new password equal to
            // the old one, and a wrong old password. Only the fourth call changes the row.
            Assert.Equal("新密码不能为空！", (string)Password("oldPSW=old").Json["msg"]);
            Assert.Equal("新密码不可与原密码一致！", (string)Password("oldPSW=old&newPSW=old").Json["msg"]);
            Assert.Equal("原密码错误!", (string)Password("oldPSW=bad&newPSW=new").Json["msg"]);
            Assert.Equal("1", (string)Password("oldPSW=old&newPSW=new").Json["status"]);
            // The stored password must change on W100 in ORG01.
            Assert.Equal("new", Harness.Scalar<string>("select Password from sms_worker where WorkerCode='W100' and OrganizeName='ORG01'"));

            Assert.Equal("用户名不能为空！", (string)Harness.Get(new PlatformHandler(), "api=ResetUserName&token=" + token).Json["msg"]);
            // Without newName the call is refused. With it, the status is 1 and the name is
            // stored.
            Assert.Equal("1", (string)Harness.Get(new PlatformHandler(), "api=ResetUserName&newName=Wang&token=" + token).Json["status"]);
            Assert.Equal("Wang", Harness.Scalar<string>("select WorkerName from sms_worker where Password='new'"));
        }

        [Fact]
        public void ClientLoadsEnabledTopLevelCodesInOrder()
        {
            // s2's empty ParentCode and s1's null one both count as top level. s3 is disabled, s4
            // has a parent and x1 belongs to another type.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,IsEnable,ParentCode,Seq,Description) values "
                + "('s2','svc','Repair',1,'',2,'r'),('s1','svc','Install',1,null,1,'i'),('s3','svc','Old',0,null,0,''),('s4','svc','Child',1,'s1',0,''),('x1','other','X',1,null,0,'')");
            var codes = Harness.Get(new PlatformHandler(), "api=SysCode&servicecode=svc&token=" + token).Json["data"];
            // Only s1 and s2 are expected, in Seq order.
            Assert.Equal(new[] { "s1", "s2" }, codes.Select(c => (string)c["Code"]).ToArray());
            var values = Harness.Get(new PlatformHandler(), "api=GetSysCode&syscode=svc&token=" + token).Json["data"];
            Assert.Equal("r", (string)values[1]["Description"]);
            // Each entry also exposes its Code as value, so the second entry reads s2 with
            // Description r.
            Assert.Equal("s2", (string)values[1]["value"]);
            // Leaving out servicecode is refused with the empty-code message.
            Assert.Equal("编码不能为空！", (string)Harness.Get(new PlatformHandler(), "api=SysCode&token=" + token).Json["msg"]);
        }
    }
}
