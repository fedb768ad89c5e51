/*
 * Covers ConsumerHandler's customer book for signed-in worker W100 of ORG01: adding and editing a
 * consumer with address and device, listing, phone lookup, deleting, and following up devices due
 * for maintenance. The constructor resets the tables and seeds a three-level address tree (33 >
 * 3301 > 330106), brand, type and review codes, and material M1 whose codes B1 and T1 come back as
 * Aqua and Purifier. Save posts form fields to AddEditConsumer; the tests then read generated IDs
 * back with Harness.Scalar and feed them to the following calls.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class ConsumerHandlerTests
    {
        private readonly string token;

        /// <summary>
        /// A new instance per test means every test starts from this sign-in and seed.
        /// </summary>
        public ConsumerHandlerTests()
        {
            token = Harness.SignIn("W100", "ORG01");
            Harness.Clear("sms_Consumer", "sms_ConsumerAddress", "sms_DeviceRecord", "sms_material", "sys_code", "sys_addressCode", "sys_organize",
                "sys_user", "gc_InterestedFollow", "sms_maintainLog", "sms_ReviewLog");
            // WorkArea names are matched against this tree: 浙江/杭州市/西湖区 is expected to give
            // Province 33 and Town 330106 although its first part is shorter than the stored name.
            Harness.Exec("insert into sys_addressCode (id,name,pid) values ('33','浙江省','0'),('3301','杭州市','33'),('330106','西湖区','3301')");
            Harness.Exec("insert into sys_code (Code,CodeType,Text) values ('B1','usedbrand','Aqua'),('T1','usedtype','Purifier'),('R1','review','Booked')");
            Harness.Exec("insert into sms_material (MaterialCode,Model,UsedBrand,UsedType,pic) values ('M1','RO-1','B1','T1','Upload/m1.png')");
        }

        private Answer Save(string fields) => Harness.Post(new ConsumerHandler(), "api=AddEditConsumer&token=" + token, fields);

        [Fact]
        public void AgentMaintainsHisCustomerBook()
        {
            // FixReturnDate is a day count and productcode=M1 adds a device record; data 1 means
            // saved.
            Assert.Equal("1", (string)Save("WorkArea=浙江/杭州市/西湖区&Name=Li&Mobile=13800000001&Address=No.1&FixReturnDate=90&productcode=M1").Json["data"]);
            var consumerId = Harness.Scalar<string>("select ConsumerID from sms_Consumer where Name='Li' and Organize='ORG01' and DoPerson='W100'");
            // New IDs are KH, yyMMdd and a five-digit sequence, so the first consumer after the
            // reset ends in 00001.
            Assert.Equal("KH" + DateTime.Now.ToString("yyMMdd") + "00001", consumerId);
            // DetailAddress is expected to be the three area names followed by the Address text.
            var addressId = Harness.Scalar<int>("select ID from sms_ConsumerAddress where ConsumerID=@0 and Province='33' and Town='330106' and DetailAddress='浙江杭州市西湖区No.1'", consumerId);
            Assert.Equal("B1", Harness.Scalar<string>("select Brand from sms_DeviceRecord where ConsumerID=@0 and ConsumerAddressID=@1 and DeviceStatus=0", consumerId, addressId));
            // This follow-up row is what appears under arrfollow in the listing.
            Harness.Exec("insert into gc_InterestedFollow (ConsumerID,FollowContent) values (@0,'call back')", consumerId);

            var book = Harness.Get(new ConsumerHandler(), "api=GetAgentConsumer&token=" + token).Json["data"];
            Assert.Equal(1, (int)book["total"]);
            var entry = book["rows"][0];
            Assert.Equal("Li", (string)entry["title"]["NameFirstSpell"]);
            Assert.Equal("Aqua", (string)entry["children"][0]["Brand"]);
            // The stored Upload/m1.png path is rewritten to an absolute image address in
            // ProductPic.
            Assert.Equal("http://127.0.0.1:8080/image/m1.png", (string)entry["children"][0]["ProductPic"]);
            Assert.Equal("call back", (string)entry["arrfollow"][0]["FollowContent"]);
            // sortWord set to the consumer ID still finds the one entry.
            Assert.Equal(1, (int)Harness.Get(new ConsumerHandler(), "api=GetAgentConsumer&sortWord=" + consumerId + "&token=" + token).Json["data"]["total"]);

            // Editing sends both IDs; a WorkArea with only two levels leaves Town empty.
            Save("ConsumerID=" + consumerId + "&ConsumerAddressID=" + addressId + "&WorkArea=浙江省/杭州市&Name=Li Lei&Mobile=13800000002&Address=No.2");
            var info = Harness.Get(new ConsumerHandler(), "api=GetConsumerinfo&ConsumerAddressID=" + addressId + "&token=" + token).Json["data"];
            Assert.Equal("Li Lei", (string)info["Consumer"]["Name"]);
            Assert.Equal("", (string)info["Consumer"]["Town"]);
            Assert.Equal("Purifier", (string)info["ProductList"][0]["Category"]);

            var deviceNo = (string)info["ProductList"][0]["DeviceNo"];
            // Deleting a product keeps the device row and marks it DeviceStatus 1 with status name
            // 删除; deleting the consumer then leaves the book empty.
            Assert.Equal("1", (string)Harness.Post(new ConsumerHandler(), "api=DelConsumerProduct&token=" + token, "deviceno=" + deviceNo).Json["data"]);
            Assert.Equal("删除", Harness.Scalar<string>("select DeviceStatusName from sms_DeviceRecord where DeviceNo=@0 and DeviceStatus=1", deviceNo));
            Assert.Equal("1", (string)Harness.Post(new ConsumerHandler(), "api=DelConsumer&token=" + token, "ConsumerID=" + consumerId).Json["data"]);
            Assert.Equal(0, (int)Harness.Get(new ConsumerHandler(), "api=GetAgentConsumer&token=" + token).Json["data"]["total"]);
        }

        [Fact]
        public void CustomerBookRefusesBadNumbersAndFollowsTheUsersScope()
        {
            // A non-numeric ConsumerAddressID or FixReturnDate is refused, each with its own
            // message.
            Assert.Equal("客户地址信息有误", (string)Save("ConsumerAddressID=x&WorkArea=浙江省").Json["msg"]);
            Assert.Equal("保养天数有误", (string)Save("FixReturnDate=soon&WorkArea=浙江省").Json["msg"]);

            // A back-office user of a net point sees every consumer under his organize.
            Harness.Exec("insert into sys_organize (OrganizeCode,NetPointType) values ('ORG01','03')");
            Harness.Exec("insert into sys_user (UserCode,OrganizeCode,IsEnable) values ('W100','ORG01',1)");
            // C1 is under ORG0101 but entered by someone else, C2 is W100's but under ORG02; only
            // C1 is expected, so for this user the scope follows the organize rather than
            // DoPerson.
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Organize,DoPerson,Deleted) values ('C1','A','ORG0101','X',0),('C2','B','ORG02','W100',0)");
            var rows = Harness.Get(new ConsumerHandler(), "api=GetAgentConsumer&token=" + token).Json["data"]["rows"];
            Assert.Equal("C1", (string)rows.Single()["title"]["ConsumerID"]);
        }

        [Fact]
        public void AnyoneLooksUpAConsumerByPhone()
        {
            // organizecode=7 is ORG01's OrganizeID; both consumers share the mobile, so only the
            // organize tells them apart.
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeID) values ('ORG01','7')");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Tel,Organize,Deleted) values ('C1','Li','13800000001','','ORG01',0),('C2','Wu','13800000001','','ORG02',0)");
            Harness.Exec("insert into sms_ConsumerAddress (ConsumerID,Address) values ('C1','No.1'),('C2','No.2')");
            // A partial mobile with no token finds C1 only, with text formatted as
            // Name(Mobile)Address.
            var found = (JArray)Harness.Get(new ConsumerHandler(), "api=GetConsumerInfoByMobile&mobile=0000001&organizecode=7").Json["data"];
            Assert.Equal("Li(13800000001)No.1", (string)found.Single()["text"]);
            Assert.Equal("查询关键字不能为空!", (string)Harness.Get(new ConsumerHandler(), "api=GetConsumerInfoByMobile").Json["msg"]);
        }

        [Fact]
        public void AgentFollowsUpDevicesDueForMaintenance()
        {
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile) values ('C1','Li','13800000001')");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,ProductCode,MaintainPerson) values ('D1','C1','M1','W100')");
            // Both logs are due in three days with ReviewStatus 621; only D1's, under ORG01, is
            // expected in the due list.
            Harness.Exec("insert into sms_maintainLog (DeviceNo,ConsumerID,ReviewStatus,OperateOrgnaize,NextMaintainTime) values ('D1','C1','621','ORG01',@0),('D2','C1','621','ORG02',@0)", DateTime.Today.AddDays(3));
            var due = Harness.Get(new ConsumerHandler(), "api=GetConsumerMaintain&token=" + token).Json["data"].Single();
            Assert.Equal("Tester", (string)due["title"]["WorkerName"]);
            // RemainDay is the number of days until NextMaintainTime, 3 here.
            Assert.Equal("3", (string)due["title"]["RemainDay"]);
            Assert.Equal("Aqua", (string)due["children"][0]["Brand"]);

            // Recording a result writes sms_ReviewLog and moves the log to 620, which drops D1
            // from the due list; a second call for D1 then returns 0.
            Assert.Equal("1", (string)Harness.Post(new ConsumerHandler(), "api=MaintainResult&token=" + token, "deviceno=D1&status=R1&remark=next week").Json["data"]);
            Assert.Equal("R1", Harness.Scalar<string>("select ReviewResult from sms_ReviewLog where DeviceNo='D1' and ReviewPerson='Tester'"));
            Assert.Equal("620", Harness.Scalar<string>("select ReviewStatus from sms_maintainLog where DeviceNo='D1'"));
            Assert.Empty(Harness.Get(new ConsumerHandler(), "api=GetConsumerMaintain&token=" + token).Json["data"]);
            Assert.Equal("0", (string)Harness.Post(new ConsumerHandler(), "api=MaintainResult&token=" + token, "deviceno=D1&status=R1").Json["data"]);
        }
    }
}
