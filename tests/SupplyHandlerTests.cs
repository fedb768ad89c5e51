/*
 * Tests SupplyHandler's visitor sign-in: exchanging a mini-program login code for an openid,
 * sending SMS verification codes, and registering a visitor against the consumer whose mobile
 * received the code. Every GET carries sign=s. The constructor seeds one consumer, KH1, with
 * mobile 13800000001.
 */
using System;
using Bralera.Web.WebAPI.MallApi;
using Stubs.WeChat;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class SupplyHandlerTests
    {
        public SupplyHandlerTests()
        {
            Harness.Clear("sms_SendMsg", "sms_Consumer", "sms_ConsumerVisitor");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Deleted) values ('KH1','Chen','13800000001',0)");
        }

        private static Answer Get(string query) => Harness.Get(new SupplyHandler(), "sign=s&" + query);

        private static string Visit(string timeToken, string code, string nick) =>
            (string)Get("api=RegisterVisit&createtime=" + timeToken + "&VisitMobile=13900000002&Code=" + code + "&NickName=" + nick + "&OpenId=o1").Json["msg"];

        [Fact]
        public void VisitorSignsIn()
        {
            var jsCode = MiniProgram.Login("wxmallapp0000001", "openid-1", "union-1");
            // The first exchange of a login code answers the openid, and a second one with the
            // same code answers empty.
            Assert.Equal("openid-1", (string)Get("api=PostCode&code=" + jsCode + "").Json["data"]);
            Assert.Equal("", (string)Get("api=PostCode&code=" + jsCode + "").Json["data"]);

            var sent = Get("api=SendVerifyCode&mobile=13800000001&keyvalue=k&createtime=T1").Json;
            Assert.Equal("发送成功", (string)sent["msg"]);
            // The sent code is stored against the mobile with createtime as its TimeToken, and it
            // is six digits.
            var code = Harness.Scalar<string>("select Code from sms_SendMsg where Moblie='13800000001' and IsSucceed=1 and TimeToken='T1'");
            Assert.Matches("^[0-9]{6}$", code);

            Assert.Equal("操作成功", Visit("T1", code, "Ann"));
            // Visiting again with the same code and token updates NickName rather than adding a
            // row, so there is one visitor per consumer and visitor mobile.
            Assert.Equal("操作成功", Visit("T1", code, "Anna"));
            Assert.Equal("Anna", Harness.Scalar<string>("select NickName from sms_ConsumerVisitor where ConsumerID='KH1' and Mobile='13900000002'"));
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_ConsumerVisitor"));

            // A login post using the SMS code as the password answers an empty body.
            Assert.Equal("", Harness.Post(new SupplyHandler(), "", "api=login&sign=s&mobile=13800000001&password=" + code + "&createtime=T1").Body);
        }

        [Fact]
        public void CodesAreRefusedForBadNumbersMissingFieldsAndTooManySends()
        {
            var bad = Get("api=SendVerifyCode&mobile=1380000&keyvalue=k&createtime=T2");
            Assert.Equal(406, bad.Status);
            Assert.Equal("手机号码格式错误", (string)bad.Json["msg"]);
            Assert.Equal("获取参数错误", (string)Get("api=SendVerifyCode&mobile=13800000001&createtime=T2").Json["msg"]);
            // Both refused sends are still recorded, as failed rows.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_SendMsg where IsSucceed=0"));

            for (int i = 0; i < 4; i++)
                Harness.Exec("insert into sms_SendMsg (GUID,Moblie,Code,IP,IsSucceed,SendTime) values (@0,'13800000009','1','',1,@1)", Guid.NewGuid().ToString(), DateTime.Now);
            // Four recent successful sends to another number are enough to refuse this send as too
            // frequent.
            Assert.Equal("发送太频繁", (string)Get("api=SendVerifyCode&mobile=13800000001&keyvalue=k&createtime=T3").Json["msg"]);
        }

        [Fact]
        public void AVisitNeedsTheRightCodeAndAKnownNumber()
        {
            // An empty createtime is rejected before any code is checked.
            Assert.Equal("createtime不能为空", Visit("", "1", "Ann"));
            Harness.Exec("insert into sms_SendMsg (GUID,Moblie,Code,TimeToken,IsSucceed,SendTime) values ('G1','13800000001','123456','T4',1,@0),('G2','13700000000','654321','T5',1,@0)", DateTime.Now);
            Assert.Equal("验证码不匹配", Visit("T4", "000000", "Ann"));
            // The right code under a different createtime does not match.
            Assert.Equal("验证码不匹配", Visit("T9", "123456", "Ann"));
            // The code matches, but its mobile belongs to no consumer, so no visitor is written.
            Assert.Equal("该号码不存在客户档案", Visit("T5", "654321", "Ann"));
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_ConsumerVisitor"));
            Harness.Exec("insert into sms_SendMsg (GUID,Moblie,Code,TimeToken,IsSucceed,SendTime) values ('G0','13800000001','111111','T4',1,@0)", DateTime.Now.AddMinutes(-5)); // an older code with the same createtime
            // The newer code still succeeds while an older row shares its createtime.
            Assert.Equal("操作成功", Visit("T4", "123456", "Ann"));
        }
    }
}
