/*
 * Exercises the mall user web API end to end against a test database. Each test first empties the
 * tables it touches and maps app id wxshop1 to organize ORG1. It then drives the handler through
 * query strings and checks two things: the JSON fields the handler answers, and the rows it leaves
 * behind. WeChat, SMS and message traffic run through stub classes (MiniProgram, AliYunSMS), so
 * tests can mint login codes, read back the SMS code sent and inspect pushed messages.
 */
using System;
using System.Linq;
using System.Web;
using Bralera.Messages;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Sharing the "db" collection makes xUnit run these tests one after another with the other
    /// database tests, since they all clear and refill the same tables.
    /// </summary>
    [Collection("db")]
    public class MallUserHandlerTests
    {
        /// <summary>
        /// PostCode carries no APPID, so the code minted here must belong to the app the handler is
        /// configured with.
        /// </summary>
        private const string Mall = "wxmallapp0000001";   // web.config MallWxAppID

        /// <summary>
        /// The query is appended raw after "api=", so the first pair names the API and the rest
        /// travel as its parameters, each behind sign=s.
        /// </summary>
        private static Answer Call(string query) => Harness.Get(new MallUserHandler(), "sign=s&api=" + query);
        private static JToken Data(string query) => Call(query).Json["data"];
        private static string Msg(string query) => (string)Call(query).Json["msg"];
        /// <summary>
        /// Session keys, encrypted data and iv are base64 and can hold '+', '/' and '=', which
        /// would be mangled unencoded in a query string.
        /// </summary>
        private static string E(string value) => HttpUtility.UrlEncode(value);

        private static void Consumer(string id, string mobile, int integral = 0, string openId = null)
        {
            // The same openid parameter fills both OpenID and MicroOpenID, so lookups by either
            // column find the consumer.
            Harness.Exec("insert into sms_Consumer (ConsumerID, Name, Mobile, ConsumerIntegral, OpenID, MicroOpenID) values (@0, 'Li', @1, @2, @3, @3)", id, mobile, integral, openId);
        }

        /// <summary>
        /// xUnit builds a new instance per test, so this clearing runs before every test and no
        /// test sees rows another one left.
        /// </summary>
        public MallUserHandlerTests()
        {
            Harness.Clear("sms_Consumer", "sms_ConsumerInformation", "sms_ConsumerRecommend", "sms_ConsumerVisitor", "sms_SendMsg", "Client",
                "sys_OrganizeAppSettings", "app_error_log", "sms_worker", "sys_config", "sys_code", "sys_EveryDayDateSign",
                "sms_ConsumerIntegralHistory", "sms_ClientCashCouponList", "sms_ConsumerPrestoreMap", "sms_WXRepair", "sys_WebMessage",
                "psi_retailsales", "sys_user");
            // Maps app id wxshop1 to its secret and organize ORG1; PostCodeBySession, PostCodeIOT
            // and login use this to pick the secret and the consumer's organize.
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo, MerchantSecretKey, Organize) values ('wxshop1', 'sec1', 'ORG1')");
        }

        [Fact]
        public void ConsumerSignsInWithWeChatAndIsRegistered()
        {
            var code = MiniProgram.Login("wxshop1", "oid1", "uid1");
            // The stub's code for wxshop1 is exchanged for a session whose openid and unionid are
            // the ones given to MiniProgram.Login.
            var session = Data("PostCodeBySession&APPID=wxshop1&code=" + code);
            Assert.Equal("oid1", (string)session["openid"]);
            Assert.Equal("uid1", (string)session["unionid"]);

            var phone = MiniProgram.GetPhoneNumber("wxshop1", "oid1", "13800000001");
            // The phone number comes back decrypted only when the same session key is used that
            // MiniProgram encrypted it with.
            Assert.Equal("13800000001", (string)Data("GetUserPhone&session_key=" + E((string)session["session_key"]) + "&encryptedData=" + E(phone[0]) + "&iv=" + E(phone[1])));

            var login = "login&mobile=13800000001&openid=oid1&Unionid=uid1&name=Li&APPID=wxshop1&recommendMobile=13900000009";
            // A first login creates the consumer and answers him under worker.consumerinfo.
            var id = (string)Data(login)["worker"]["consumerinfo"]["ConsumerID"];
            // IDs are KH, the date as yyMMdd and a five-digit daily serial, so the first consumer
            // of the day ends in 00001.
            Assert.Equal("KH" + DateTime.Now.ToString("yyMMdd") + "00001", id);
            Assert.Equal("ORG1", Harness.Scalar<string>("select Organize from sms_Consumer where MicroOpenID='oid1'"));
            // A recommendMobile on first login records who referred this mobile.
            Assert.Equal("13800000001", Harness.Scalar<string>("select LogonMobile from sms_ConsumerRecommend where RecommendMobile='13900000009'"));

            // Signing in again finds him and links his mobile to his WeChat identity.
            Assert.Equal(id, (string)Data(login.Replace("oid1", "oid1b"))["worker"]["consumerinfo"]["ConsumerID"]);
            // The second login matches on mobile, so no second consumer row is added.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_Consumer"));
            Assert.Equal("oid1b", Harness.Scalar<string>("select OpenID from sms_ConsumerInformation where ConsumerID=@0 and Type='micro'", id));
        }

        [Fact]
        public void ConsumerExchangesCodesOfTheMallAndOfAnIotApp()
        {
            // PostCode answers the openid as data and the unionid at the top level of the JSON,
            // not inside data.
            var mall = Call("PostCode&code=" + MiniProgram.Login(Mall, "oid2", "uid2")).Json;
            Assert.Equal("oid2", (string)mall["data"]);
            Assert.Equal("uid2", (string)mall["unionid"]);
            Assert.Equal("oid3", (string)Data("PostCodeIOT&APPID=wxshop1&code=" + MiniProgram.Login("wxshop1", "oid3")));
            // Each successful code exchange (mall and IoT) writes one app_error_log row with
            // targetpage openID, hence two.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from app_error_log where targetpage='openID'"));

            // A code WeChat refuses still answers success, with no openid; WeChat's refusal is logged.
            Assert.Equal("", (string)Data("PostCode&code=used-or-forged"));
            // WeChat's error code and message are written into the log text.
            Assert.Contains("cont2=40029,cont3=invalid code", Harness.Scalar<string>("select top 1 errormessage from app_error_log order by id desc"));
            // A missing code is refused before WeChat is called.
            Assert.Equal("code 不能为空!", Msg("PostCodeIOT&APPID=wxshop1"));
            var noSecret = Call("PostCodeIOT&APPID=unknown&code=" + MiniProgram.Login("unknown", "oid4"));
            // An APPID with no sys_OrganizeAppSettings row has no secret, and the whole body is
            // checked so status stays the string "0" and data null.
            Assert.Equal("{\"status\":\"0\",\"msg\":\"appsecret未设置\",\"data\":null}", noSecret.Body);
        }

        [Fact]
        public void ConsumerGetsAnSmsCodeAndRegistersAVisitor()
        {
            // SMS codes are tied to an existing consumer, so one is needed for the sent code to be
            // usable for a visit.
            Consumer("C1", "13800000001");
            var sent = Data("SendVerifyCode&mobile=13800000001&keyvalue=k&createtime=T1");
            // The code answered equals the one the AliYunSMS stub recorded, and isview 0 marks
            // this first send of the day.
            Assert.Equal(AliYunSMS.Sent.Last().Value, (string)sent["verifycode"]);
            Assert.Equal("0", (string)sent["isview"]);

            // The visitor is matched to the sending consumer through createtime T1, the time token
            // of that send, not through his mobile.
            var visit = "RegisterVisit&createtime=T1&VisitMobile=13700000000&NickName=V&OpenId=ov&Code=";
            Assert.Equal("验证码不匹配", Msg(visit + "000000x"));
            // With the right code the visitor row is written under C1 and 1 is answered.
            Assert.Equal(1, (int)Data(visit + sent["verifycode"]));
            Assert.Equal("ov", Harness.Scalar<string>("select MicroOpenID from sms_ConsumerVisitor where ConsumerID='C1' and Mobile='13700000000'"));
            // Registering the same visitor mobile again overwrites the stored nickname from V to
            // W.
            Data(visit.Replace("NickName=V", "NickName=W") + sent["verifycode"]);
            Assert.Equal("W", Harness.Scalar<string>("select NickName from sms_ConsumerVisitor"));
        }

        [Fact]
        public void VerifyCodesAreRefusedOrShownByTheRules()
        {
            // A seven-digit mobile fails the format check.
            Assert.Equal("手机号码格式错误", Msg("SendVerifyCode&mobile=1380000&keyvalue=k&createtime=T2"));
            // Without keyvalue the send is refused as a parameter error.
            Assert.Equal("获取参数错误", Msg("SendVerifyCode&mobile=13800000003&createtime=T2"));
            // Both refusals above are still written to sms_SendMsg as failed sends.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_SendMsg where IsSucceed=0"));
            // Two successful sends of today are inserted so the next send is the third of the day.
            for (var i = 0; i < 2; i++)
                Harness.Exec("insert into sms_SendMsg (GUID, Moblie, SendTime, Code, IsSucceed) values (@0, '13800000003', @1, '1', 1)", "G" + i, DateTime.Now);
            // On that third send isview turns to 1.
            Assert.Equal("1", (string)Data("SendVerifyCode&mobile=13800000003&keyvalue=k&createtime=T3")["isview"]);

            // The code is right, but it went to 13800000003, which has no consumer row, so the
            // visit is refused for lack of a customer file.
            Assert.Equal("该号码不存在客户档案", Msg("RegisterVisit&createtime=T3&VisitMobile=1&Code=" + AliYunSMS.Sent.Last().Value));
            // createtime is checked first, as without it no send can be matched.
            Assert.Equal("createtime不能为空", Msg("RegisterVisit&VisitMobile=1&Code=1"));
        }

        [Fact]
        public void MemberMiniProgramLoginKeepsAClientAccount()
        {
            // type=2 is the member path: it keeps a Client row instead of a consumer, so
            // consumerinfo is null and workerinfo carries the Client.
            var login = Data("login&mobile=13800000005&openid=om5&Unionid=u5&name=Wu&headimg=h.png&type=2&recommendMobile=13900000009")["worker"];
            Assert.Equal(JTokenType.Null, login["consumerinfo"].Type);
            var id = (int)login["workerinfo"]["ID"];
            // headimg is stored as the Client's Pic.
            Assert.Equal("h.png", Harness.Scalar<string>("select Pic from Client where ID=@0", id));

            // Logging in again with the same mobile but a new openid keeps the same Client ID.
            Assert.Equal(id, (int)Data("login&mobile=13800000005&openid=om6&Unionid=u6&type=2")["worker"]["workerinfo"]["ID"]);
            // ClientId holds the unionid and is replaced by the newer one, u6.
            Assert.Equal("u6", Harness.Scalar<string>("select ClientId from Client where OpenID='om6'"));
            // The second login sent no recommendMobile, so still only the first referral row
            // exists.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_ConsumerRecommend"));

            // Where the site registers members and keeps each organize's consumers apart, the new one is the organize's and is found again.
            Harness.WithSettings(s => { s.CurrentSite = "RalbeRix"; s.HunHeBuShu = "true"; }, () =>
            {
                // Under these site settings a type=2 login also yields a consumer ID, and the
                // APPID assigns it organize ORG1.
                var first = (string)Data("login&mobile=13800000007&openid=om7&type=2&APPID=wxshop1")["worker"]["consumerinfo"]["ConsumerID"];
                // The same mobile logging in again finds that consumer rather than creating
                // another.
                Assert.Equal(first, (string)Data("login&mobile=13800000007&openid=om7&type=2&APPID=wxshop1")["worker"]["consumerinfo"]["ConsumerID"]);
                Assert.Equal("ORG1", Harness.Scalar<string>("select Organize from sms_Consumer where Mobile='13800000007'"));
            });

            // Mobile is required before any lookup.
            Assert.Equal("号码不能为空!", Msg("login&openid=x"));
            Harness.Exec("insert into sms_worker (WorkerCode, IsEnable) values ('13800000006', 1)");
            // A mobile that is already an enabled sms_worker cannot be bound as a member.
            Assert.Equal("该号码暂无法绑定，请联系管理员!", Msg("login&mobile=13800000006"));
        }

        [Fact]
        public void OutletAccountLogsInWithItsSmsCodeOnlyBehindTheDeadPostSwitch()
        {
            // Called through the api dispatch by POST, NetLogin answers an empty body, so the
            // checks below call the method directly.
            Assert.Equal("", Harness.Post(new MallUserHandler(), "sign=s&api=NetLogin", "Moblie=1&Code=1").Body);
            // U8's organize code is shorter than U7's, and U8 is the account refused outlet rights
            // below.
            Harness.Exec("insert into sys_user (UserCode, UserId, OrganizeCode, IsEnable) values ('13800000007', 'U7', '01040101', 1), ('13800000008', 'U8', '0102', 1)");
            // TimeToken T7 pairs this stored code with createtime=T7 in the request.
            Harness.Exec("insert into sms_SendMsg (GUID, Moblie, Code, TimeToken) values ('G7', '13800000007', '123456', 'T7')");
            // Builds a bare HttpContext over a StringWriter so the method's written response can
            // be read back as text.
            string NetLogin(string query)
            {
                var writer = new System.IO.StringWriter();
                new MallUserHandler().NetLogin(new HttpContext(new HttpRequest("", "http://localhost/h.ashx", query), new HttpResponse(writer)));
                return writer.ToString();
            }
            Assert.Contains("账号不存在", NetLogin("Moblie=13800000009&Code=1"));
            Assert.Contains("没有网点权限", NetLogin("Moblie=13800000008&Code=1"));
            Assert.Contains("验证码错误", NetLogin("Moblie=13800000007&Code=1&createtime=T7"));
            // A right code answers the sys_user's UserId under data.worker.
            Assert.Equal("U7", (string)JObject.Parse(NetLogin("Moblie=13800000007&Code=123456&createtime=T7&OpenId=on7"))["data"]["worker"]["UserId"]);
            // The OpenId given on a successful login is saved as the user's MicroOpenID.
            Assert.Equal("on7", Harness.Scalar<string>("select MicroOpenID from sys_user where UserCode='13800000007'"));
        }

        /// <summary>
        /// Turns points on: 100 points are worth 1 yuan, 1 point per 10 yuan spent, and check-in
        /// streak milestones of 1, 3 and 7 days pay 2, 10 and 30 points.
        /// </summary>
        private static void PointsOn()
        {
            Harness.Exec("insert into sys_config (SettingCode, SettingValue) values ('IsOpenIntegral', 'true'), ('Integral', '100'), ('ConsumptionMoney', '10'), ('SatisfactionCondition', '50')");
            Harness.Exec("insert into sys_code (Code, CodeType, Value, IsEnable) values ('S1', 'IntegralSignIn', '1,2', 1), ('S3', 'IntegralSignIn', '3,10', 1), ('S7', 'IntegralSignIn', '7,30', 1)");
        }

        [Fact]
        public void ConsumerChecksInAndReadsHisPoints()
        {
            PointsOn();
            Consumer("C1", "13800000001", 5);
            // Checking in at streak 1 pays the 1-day 2 points: 5 + 2 = 7.
            Assert.Equal(7, (int)Data("UserSignIn&Mobile=13800000001&OpenID=o1"));
            // A second check-in on the same day is refused.
            Assert.Equal("当天内请勿重复签到", Msg("UserSignIn&Mobile=13800000001"));
            Assert.Equal(7, (int)Data("GetUserIntegral&Mobile=13800000001"));
            var list = Data("GetIntegralList&Mobile=13800000001");
            Assert.Equal("7", (string)list["total"]);
            // The history holds the one check-in, worth 2 points.
            Assert.Equal("2", (string)list["rows"]["rows"].Single()["DoJiFen"]);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), (string)list["rows"]["rows"][0]["Intime"]);

            var rule = Data("GetIntegralRule");
            // The Source text is built from the enabled IntegralSignIn codes, the 1-day value
            // being quoted as the daily amount.
            Assert.Equal("每日签到获得2积分；连续签到1天获得2积分；连续签到3天获得10积分；连续签到7天获得30积分", (string)rule["Source"]);
            // Built from ConsumptionMoney 10 and Integral 100 in sys_config.
            Assert.StartsWith("每消费10元获得1积分，每100积分抵扣现金1元", (string)rule["content"]);
        }

        [Fact]
        public void CheckInStreaksPayMilestonesAndRestart()
        {
            PointsOn();
            Consumer("C1", "13800000001");
            // Yesterday's check-in with a 2-day streak; SignAfter below resets this row's time and
            // streak before each check-in.
            Harness.Exec("insert into sys_EveryDayDateSign (ConsumerID, AddTime, ContinueDates) values ('C1', @0, 2)", DateTime.Now.AddDays(-1));
            JToken SignAfter(int daysAgo, int streak)
            {
                Harness.Exec("update sys_EveryDayDateSign set AddTime=@0, ContinueDates=@1", DateTime.Now.AddDays(-daysAgo), streak);
                return Data("UserSignIn&Mobile=13800000001");
            }
            // Yesterday at streak 2 continues to 3, which pays the 3-day 10 points: 0 + 10 = 10.
            Assert.Equal("{\"ConsumerIntegral\":10,\"Continue\":3}", SignAfter(1, 2).ToString(Newtonsoft.Json.Formatting.None));
            // Three days ago breaks the streak, so it restarts at 1 and pays 2: 10 + 2 = 12.
            Assert.Equal("{\"ConsumerIntegral\":12,\"Continue\":1}", SignAfter(3, 6).ToString(Newtonsoft.Json.Formatting.None));
            // Yesterday at streak 7 also restarts at 1 and pays 2, giving 14.
            Assert.Equal("{\"ConsumerIntegral\":14,\"Continue\":1}", SignAfter(1, 7).ToString(Newtonsoft.Json.Formatting.None));
            // Each check-in records the balance after it in the points history.
            Assert.Equal(14, Harness.Scalar<int>("select top 1 NowIntegral from sms_ConsumerIntegralHistory order by ID desc"));
            // One minute before midnight two days ago is under 48 hours back but a calendar day
            // was missed.
            Harness.Exec("update sys_EveryDayDateSign set AddTime=@0, ContinueDates=2", DateTime.Today.AddDays(-1).AddMinutes(-1)); // late the day before yesterday
            // The streak is judged by calendar day, so it restarts at 1.
            Assert.Equal(1, (int)Data("UserSignIn&Mobile=13800000001")["Continue"]);

            // A mobile with no consumer is told to register first.
            Assert.Equal("请先前往注册再操作签到", Msg("UserSignIn&Mobile=13899999999"));
            Harness.Exec("update sys_code set IsEnable=0");
            // With every IntegralSignIn code disabled, check-in is refused.
            Assert.Equal("签到功能暂未开启", Msg("UserSignIn&Mobile=13800000001"));
            // The rule text cannot be built without enabled codes either.
            Assert.Equal("签到规则暂未确定", Msg("GetIntegralRule"));
            Harness.Exec("update sys_config set SettingValue=@0 where SettingCode='IsOpenIntegral'", "false");
            // With points switched off, that refusal comes before the check-in one.
            Assert.Equal("积分功能暂未开启", Msg("UserSignIn&Mobile=13800000001"));
            Assert.Equal("积分功能暂未开启", Msg("GetIntegralRule"));
        }

        [Fact]
        public void ConsumerSeesHisUsableCouponsAndPreDeposit()
        {
            // openid oid1 is what GetUserPreStore and the APPID form of the coupon list use to
            // find C1.
            Consumer("C1", "13800000001", 0, "oid1");
            // Coupon A matches by mobile and B only by ConsumerID; C has State 1 and D has already
            // ended, and neither is listed.
            Harness.Exec("insert into sms_ClientCashCouponList (CashCouponName, State, EndDate, ClientMobile, ConsumerID) values ('A', '0', @0, '13800000001', null), ('B', '0', @0, null, 'C1'), ('C', '1', @0, '13800000001', null), ('D', '0', @1, '13800000001', null)",
                DateTime.Now.AddDays(3), DateTime.Now.AddDays(-1));
            Harness.Exec("insert into sms_ConsumerPrestoreMap (ConsumerID, AmountLess) values ('C1', 120.5)");
            string Names(JToken list) => string.Join(",", list.Select(c => (string)c["CashCouponName"]).OrderBy(n => n));
            // By mobile alone only A qualifies.
            Assert.Equal("A", Names(Data("GetUserCashCouponList&Mobile=13800000001")));
            // APPID plus openid identify C1, which adds the ConsumerID-only coupon B.
            Assert.Equal("A,B", Names(Data("GetUserCashCouponList&Mobile=13800000001&APPID=wxshop1&openid=oid1")));
            Assert.Equal("客户号码不能为空", Msg("GetUserCashCouponList"));

            // The remaining pre-deposit is answered with two decimals.
            Assert.Equal("120.50", (string)Data("GetUserPreStore&openid=oid1&APPID=wxshop1")["AmountLess"]);
            // An unknown openid answers null data, not an error.
            Assert.Equal(JTokenType.Null, Data("GetUserPreStore&openid=nobody&APPID=wxshop1").Type);
            Assert.Equal("客户信息不能为空", Msg("GetUserPreStore&APPID=wxshop1"));
        }

        [Fact]
        public void ConsumerCancelsOrReschedulesHisWeChatReport()
        {
            // Both reports are in status 0, the state in which a consumer may still cancel or
            // reschedule.
            Harness.Exec("insert into sms_WXRepair (RepairOrder, ServiceStatus, TypeName) values ('R1', '0', 'Filter'), ('R2', '0', 'Filter')");
            // The stop reason group is picked by its Text matching the report's TypeName, Filter.
            Harness.Exec("insert into sys_code (Code, CodeType, Text, IsEnable) values ('SR1', 'ServiceStopReason', 'Filter', 1)");
            Harness.Exec("insert into sys_code (Code, ParentCode, Value, Text, IsEnable) values ('SR1a', 'SR1', 'a1', 'No need', 1), ('SR1b', 'SR1', 'b1', 'Off', 0)");
            Harness.Exec("insert into sys_WebMessage (WorkOrderID, HasCheck) values ('R1', 0)");
            var reasons = Data("GetUserCancel&RepairOrder=R1");
            // Only enabled children of that group are offered, value being the child's Code and
            // text its Text, so the disabled SR1b is left out.
            Assert.Equal("SR1a No need", (string)reasons.Single()["value"] + " " + (string)reasons.Single()["text"]);
            // An unknown report answers null.
            Assert.Equal(JTokenType.Null, Data("GetUserCancel&RepairOrder=R9").Type);

            // Type=1 cancels the report and answers 1.
            Assert.Equal(1, (int)Data("ConsumerOperateWXReport&RepairOrder=R1&Type=1&Remark=r&CancelName=No%20need&CancelCode=a1&Mobile=13800000001"));
            // Cancelling sets status 2, ServiceRemark 1, the cancel code and the caller's mobile
            // as Operator.
            Assert.Equal("2|1|a1|13800000001", Harness.Scalar<string>("select concat(ServiceStatus,'|',ServiceRemark,'|',CancelCode,'|',Operator) from sms_WXRepair where RepairOrder='R1'"));
            // The web message for that report is marked as checked.
            Assert.Equal(1, Harness.Scalar<int>("select HasCheck from sys_WebMessage"));
            // Once cancelled, R1 is no longer in status 0, so another operation is refused.
            Assert.Equal("该微信报单未满足操作状态，请联系客服进行操作！", Msg("ConsumerOperateWXReport&RepairOrder=R1&Type=1"));

            // Type=2 reschedules: it answers 0, keeps status 0 and stores the new service time.
            Assert.Equal(0, (int)Data("ConsumerOperateWXReport&RepairOrder=R2&Type=2&ServiceTime=2030-01-02%2009:00:00&Mobile=1"));
            Assert.Equal("0|2030-01-02 09:00:00", Harness.Scalar<string>("select concat(ServiceStatus,'|',ServiceTime) from sms_WXRepair where RepairOrder='R2'"));
        }

        [Fact]
        public void ShopPaymentNoticeGoesToTheOrdersConsumer()
        {
            Consumer("C1", "13800000001", 0, "oid9");
            Harness.Exec("insert into psi_retailsales (BillNo, ConsumerID, PayMoeny) values ('SO1', 'C1', 99.5), ('SO2', 'C9', 1)");
            // The order's consumer C1 has an openid, so the notice is sent and 1 is answered.
            Assert.Equal(1, (int)Data("SendShopWxPayMessage&OrderNum=SO1"));
            var message = MiniProgram.Messages.Last();
            // The stub records each message as parts: index 1 is the openid it went to and index 3
            // the template data JSON.
            Assert.Equal("oid9", message[1]);
            // The paid amount is formatted with two decimals and a yuan suffix.
            Assert.Contains("\"amount2\":{\"value\":\"99.50元\"}", message[3]);
            // SO2's consumer C9 has no row and SO9 no order; both answer 0 without sending.
            Assert.Equal(0, (int)Data("SendShopWxPayMessage&OrderNum=SO2"));
            Assert.Equal(0, (int)Data("SendShopWxPayMessage&OrderNum=SO9"));
        }

        [Fact]
        public void MemberViewsHisTeam()
        {
            // A small tree: P0 above M1, M1 over D1, D2 and disabled X1, and U1 under D2.
            Harness.Exec("insert into sys_user (UserCode, UserName, ParentCode, IsEnable) values ('P0', 'Boss', null, 1), ('M1', 'Me', 'P0', 1), ('D1', 'Down1', 'M1', 1), ('D2', 'Down2', 'M1', 1), ('X1', 'Off', 'M1', 0), ('U1', 'Under', 'D2', 1)");
            var team = Data("MyTeamList&Moblie=M1&ParentCode=P0");
            // dataself holds the user named by ParentCode, M1's parent.
            Assert.Equal("Boss", (string)team["dataself"].Single()["UserName"]);
            // datadown lists M1's enabled direct children, which leaves out disabled X1.
            Assert.Equal("D1,D2", string.Join(",", team["datadown"].Select(u => (string)u["UserCode"]).OrderBy(c => c)));
            // dataup holds U1, the child of D2.
            Assert.Equal("U1", (string)team["dataup"].Single()["UserCode"]);
            // Without ParentCode the call still answers, and D1 has nobody below him.
            Assert.Empty(Data("MyTeamList&Moblie=D1")["datadown"]);
            // A disabled account is answered as if it did not exist.
            Assert.Equal("账号不存在，请联系管理员!", Msg("MyTeamList&Moblie=X1"));
        }
    }
}
