/*
 * Covers UserHandler's sign-in, identity, upload, booking, referral, worker-count, shop points and
 * coupon apis, each against seeded tables and the SMS, WeChat and mini-program stubs. Most tests
 * reseed their own tables. The Worker helper sets up one worker whose code and mobile are both
 * Mobile, under organize ORG1. Answers are read as JSON through Get, Post and Msg; the upload test
 * calls the running site over HTTP with multipart forms and fetches the saved files back. Two
 * tests compare the raw Body string, so field order and spacing in those answers matter.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Bralera.Messages;
using Bralera.Models;
using Bralera.WeChat.MP.app;
using Stubs.WeChat;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class UserHandlerTests
    {
        private const string Mobile = "13800000001";

        /// <summary>
        /// WorkerNo N1 and password pw feed the relogin hash. OrganizeName holds ORG1, the code
        /// seeded in sys_organize below.
        /// </summary>
        private static void Worker()
        {
            Harness.Clear("sms_worker", "sys_user", "sys_organize", "AccessToken", "sys_LoginLog", "sms_SendMsg", "sms_WorkerOrganize", "sms_WorkOrder");
            Harness.Exec("insert into sms_worker (WorkerCode, WorkerNo, WorkerName, OrganizeName, Mobile, Password) values (@0, 'N1', 'Li', 'ORG1', @0, 'pw')", Mobile);
            Harness.Exec("insert into sys_organize (OrganizeCode, OrganizeName, Department) values ('ORG1', 'Point 1', '494167')");
        }

        private static Answer Get(string query) => Harness.Get(new UserHandler(), query);
        private static Answer Post(string query, string body) => Harness.Post(new UserHandler(), query, body);
        private static string Msg(Answer answer) => (string)answer.Json["msg"];
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text, the form in which relogin hashes are compared.
        /// </summary>
        private static string Md5(string text) => BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();

        [Fact]
        public void WorkerSignsInWithAnSmsCodeAndItsTokenOpensSecureCalls()
        {
            Worker();
            // Service ends ten days and one hour from now, which login reports as leftDay 10.
            Harness.Exec("insert into sms_WorkerOrganize (WorkerCode, OrganizeCode, ServiceEndTime) values (@0, 'ORG1', @1)", Mobile, DateTime.Now.AddDays(10).AddHours(1));
            // WO1 is assigned to the worker with status 613. WO2 is unassigned, flagged for CSM
            // distribution and received at ORG1.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID, WorkerID, Status, IsDistribution_CSM, ReceivePoint) values ('WO1', @0, '613', 0, null), ('WO2', @0, '608', 1, 'ORG1')", Mobile);
            Harness.Clear("sms_WXRepair");
            Harness.Exec("insert into sms_WXRepair (RepairOrder, ServiceStatus, Organize) values ('WX1', '0', 'ORG1')");
            // sendVerifyCode needs keyvalue and createtime besides the mobile.
            var sent = Get("api=sendVerifyCode&mobile=" + Mobile + "&keyvalue=k&createtime=T1");
            Assert.Equal("0", (string)sent.Json["data"]["isview"]);
            // The SMS stub records each sent code by mobile, and Last takes the newest.
            var code = AliYunSMS.Sent.Last(m => m.Key == Mobile).Value;
            // Moblie is the column's own spelling; the send is stored as succeeded with the same
            // code.
            Assert.Equal(code, Harness.Scalar<string>("select Code from sms_SendMsg where Moblie=@0 and IsSucceed=1", Mobile));

            // The code with an extra leading character is refused.
            Assert.Equal("验证码错误!", Msg(Get("api=login&username=" + Mobile + "&password=x" + code + "&createtime=T1")));
            // Version 2.1 is written to the login log under the issued token.
            var login = Get("api=login&username=" + Mobile + "&password=" + code + "&createtime=T1&version=2.1").Json["data"];
            var token = (string)login["token"];
            Assert.Equal(token, Harness.Scalar<string>("select token from AccessToken where WorkerCode=@0", Mobile));
            Assert.Equal("2.1", Harness.Scalar<string>("select version from sys_LoginLog where token=@0", token));
            Assert.Equal(10, (int)login["leftDay"]);
            // Each count is 1, matching the three seeded rows WO1, the WX1 repair at ORG1 and WO2.
            Assert.Equal("1|1|1", login["workcount"]["workcount"] + "|" + login["workcount"]["workWXcount"] + "|" + login["workcount"]["workDistibutionCSRCount"]);
            // OrganizeCode comes back as "ORG1,0".
            Assert.Equal("ORG1,0", (string)login["worker"]["OrganizeCode"]);

            // postCid stores the posted appid as the worker's Cid.
            Assert.Equal("1", (string)Post("api=postCid&token=" + token, "appid=cid-9&device=android").Json["status"]);
            Assert.Equal("cid-9", Harness.Scalar<string>("select Cid from sms_worker"));
            // The literal text "null" is refused.
            Assert.Equal("提交失败!", Msg(Post("api=postCid&token=" + token, "appid=null")));
        }

        [Fact]
        public void SmsCodeAndLoginRefuseBadInput()
        {
            Worker();
            // This worker's number is not a mobile, and it has no organize.
            Harness.Exec("insert into sms_worker (WorkerCode, WorkerNo) values ('23800000001', 'N2')");
            // "123" fails the mobile format check.
            Assert.Equal("手机号码格式错误", Msg(Get("api=sendVerifyCode&mobile=123")));
            // Missing createtime is refused.
            Assert.Equal("获取参数错误", Msg(Get("api=sendVerifyCode&mobile=" + Mobile + "&keyvalue=k")));
            // A mobile with no worker is refused.
            Assert.Equal("该号码无权限访问，请联系平台核实", Msg(Get("api=sendVerifyCode&mobile=13900000009&keyvalue=k&createtime=T")));
            // The gateway refuses a number that is no mobile; the attempt is kept as failed.
            Assert.Equal("短信发送失败", Msg(Get("api=sendVerifyCode&mobile=23800000001&keyvalue=k&createtime=T")));
            // The send attempt is stored with IsSucceed false.
            Assert.False(Harness.Scalar<bool>("select IsSucceed from sms_SendMsg where Moblie='23800000001'"));
            Assert.Equal("用户名或验证码不能为空!", Msg(Get("api=login&username=" + Mobile)));
            Assert.Equal("用户不存在，请加盟注册后进行登陆!", Msg(Get("api=login&username=13900000009&password=1")));
            // A worker without an organize cannot log in.
            Assert.Equal("师傅的服务网点不存在，请联系管理员设置!", Msg(Get("api=login&username=23800000001&password=1")));
        }

        [Fact]
        public void ReloginNeedsTheHashOfWorkerNoAndPassword()
        {
            Worker();
            // A wrong hash is refused, and an unknown user gets a different message.
            Assert.Equal("登录错误，请检查用户名及密码", Msg(Post("api=relogin", "userId=" + Mobile + "&hashCode=abc")));
            Assert.Equal("无此用户，请先注册", Msg(Post("api=relogin", "userId=13900000009&hashCode=abc")));
            // hashCode must be the MD5 of WorkerNo followed by Password: Md5("N1pw"). The cid is
            // stored on the worker.
            var data = Post("api=relogin", "userId=" + Mobile + "&hashCode=" + Md5("N1pw") + "&cid=c7").Json["data"];
            // The answer's hashCode is the MD5 of the new token followed by the password.
            Assert.Equal(Md5((string)data["token"] + "pw"), (string)data["hashCode"]);
            Assert.Equal("c7", Harness.Scalar<string>("select Cid from sms_worker"));
        }

        [Fact]
        public void AuthLoginSignsInWorkersAndClerksByMobile()
        {
            Worker();
            // A clerk in sys_user, not a worker.
            Harness.Exec("insert into sys_user (UserCode, UserMobile, UserName, OrganizeCode) values ('U1', '13700000002', 'Wang', 'ORG1')");
            // A worker signs in by mobile, and the openid is saved as WXNumber.
            Assert.Equal("Li", (string)Get("api=AuthLogin&mobile=" + Mobile + "&openid=oW1").Json["data"]["worker"]["WorkerName"]);
            Assert.Equal("oW1", Harness.Scalar<string>("select WXNumber from sms_worker"));
            var clerk = Get("api=AuthLogin&mobile=13700000002").Json["data"];
            // The clerk comes back with WorkerType -2, and the token row stores the UserCode U1 as
            // WorkerNo.
            Assert.Equal("-2", (string)clerk["worker"]["WorkerType"]);
            Assert.Equal("U1", Harness.Scalar<string>("select WorkerNo from AccessToken where token=@0", (string)clerk["token"]));
            Assert.Equal("该号码无权限访问，请联系平台核实", Msg(Get("api=AuthLogin&mobile=13700000009")));
        }

        [Fact]
        public void MiniProgramResolvesTheWeChatIdentity()
        {
            var token = Harness.SignIn("W300", "ORG1");
            Harness.Clear("sms_WorkerWXFormInfo");
            var app = System.Configuration.ConfigurationManager.AppSettings["WxMiniAppID"];
            // The stub mints a login code for open1 under the configured mini-program app id.
            var c1 = MiniProgram.Login(app, "open1", "union1");
            Assert.Equal("open1", (string)Post("api=PostCode", "code=" + c1).Json["data"]);
            // Using the same code again yields null.
            Assert.Null((string)Post("api=PostCode", "code=" + c1).Json["data"]);
            Assert.Equal("open2", (string)Post("api=PostModelCode", "code=" + MiniProgram.Login(app, "open2", "union2")).Json["data"]["openId"]);
            // An empty body means no code, and the call is refused.
            Assert.Equal("code 不能为空!", Msg(Post("api=PostModelCode", "")));

            using (var aes = Aes.Create())
            {
                // A fixed key of bytes 1 to 16 encrypts the phone JSON with Aes.Create's defaults
                // and its random IV.
                aes.Key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
                var plain = Encoding.UTF8.GetBytes("{\"phoneNumber\":\"13900000000\"}");
                var secret = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // Base64 can contain '+', '/' and '=', so each part is URL-escaped before going
                // into the query.
                string B64(byte[] b) => Uri.EscapeDataString(Convert.ToBase64String(b));
                var phone = Get("api=GetUserPhone&session_key=" + B64(aes.Key) + "&iv=" + B64(aes.IV) + "&encryptedData=" + B64(secret));
                // The handler decrypts the data with session_key and iv and returns phoneNumber.
                Assert.Equal("13900000000", (string)phone.Json["data"]);
            }

            Assert.Equal("1", (string)Post("api=UpdateWXFormId&token=" + token, "form_id=f1").Json["status"]);
            Post("api=UpdateWXFormId&token=" + token, "form_id=f2");
            // The later form id f2 is what the query reads back for W300.
            Assert.Equal("f2", Harness.Scalar<string>("select FormId from sms_WorkerWXFormInfo where WorkerCode='W300'"));
        }

        [Fact]
        public void ConsumerBooksAServiceAndTheBranchIsTold()
        {
            Harness.Clear("sms_WXRepair", "sys_WebMessage", "sys_user", "sys_code", "sys_OrganizeAppSettings");
            Harness.Exec("insert into sys_code (Code, Text) values ('B1', 'Aqua')");
            // APPID wxA maps to ORG7, so the booking lands there rather than at the posted
            // OrganizeID ORG1.
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo, MerchantSecretKey, Organize) values ('wxA', 's', 'ORG7')");
            // Two ORG7 users, each expected to get a message.
            Harness.Exec("insert into sys_user (UserCode, UserName, OrganizeCode) values ('U5', 'a', 'ORG7'), ('U9', 'b', 'ORG7')");
            const string form = "consumerName=Zhao&Mobile=13600000000&Type=yj&Brand=B1&Model=RO-1&OrganizeID=ORG1&APPID=wxA&Remark=undefined";
            Assert.Equal("WX1", (string)Post("api=SubmitRepairXiu", form).Json["data"]);
            // Brand code B1 is stored as its text Aqua, Organize comes from APPID, Type yj is
            // stored as 116 with its TypeName, Remark "undefined" is stored empty, and
            // ServiceStatus is 0.
            Assert.Equal("Aqua|ORG7|116|移机||0", Harness.Scalar<string>("select concat(Brand,'|',Organize,'|',Type,'|',TypeName,'|',Remark,'|',ServiceStatus) from sms_WXRepair"));
            // One message goes to each ORG7 user, tied to WX1.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sys_WebMessage where OrderType='19361' and WorkOrderID='WX1' and ConsumerID in ('U5','U9')"));

            // The same form again is refused as a repeat booking.
            Assert.Equal("您已预约，请勿重复预约!", Msg(Post("api=SubmitRepairXiu", form)));
            // Changing only the model is accepted as a new booking, WX2.
            Assert.Equal("WX2", (string)Post("api=SubmitRepairXiu", form.Replace("RO-1", "RO-2")).Json["data"]);
            // A form without Type is refused.
            Assert.Equal("未获取业务类型，请刷新页面重或拨打客服热线下单!", Msg(Post("api=SubmitRepairXiu", "Mobile=1")));
            Assert.Equal("二维码绑定失效!", Msg(Post("api=SubVideo", "OrganizeCode=ORG1")));
            Assert.Equal("上传图片为空!", Msg(Post("api=SubImage", "lat=1")));
        }

        [Fact]
        public void HostedProgramSavesPhotosVideosAndShareCodes()
        {
            // The upload body; the test expects these exact bytes back from the served URL.
            var png = new byte[] { 137, 80, 78, 71, 13, 10 };
            Answer Upload(string api, string type, params string[] fields)
            {
                var form = new MultipartFormDataContent();
                // fields holds name and value pairs, added as string parts.
                for (int i = 0; i < fields.Length; i += 2)
                    form.Add(new StringContent(fields[i + 1]), fields[i]);
                var file = new ByteArrayContent(png);
                file.Headers.ContentType = new MediaTypeHeaderValue(type);
                // The file part's name takes its extension from the content subtype, such as png
                // or mp4.
                form.Add(file, "file", "f." + type.Split('/')[1]);
                return Harness.Http("/API/UserHandler.ashx?api=" + api, form);
            }
            // Replaces the :8080 in the returned URL with BRALERA_HTTP_PORT when that variable is
            // set.
            byte[] Served(string url) => new HttpClient().GetByteArrayAsync(url.Replace(":8080", ":" + (Environment.GetEnvironmentVariable("BRALERA_HTTP_PORT") ?? "8080"))).Result;

            var photo = (string)Upload("SubImage", "image/png", "lat", "30.1", "lng", "120.2").Json["data"];
            // The photo is saved under a fixed folder, with a numeric suffix and the png
            // extension.
            Assert.Matches(@"^http://127\.0\.0\.1:8080/Upload/WorkOrder/13888888888/13888888888_0_\d+\.png$", photo);
            Assert.Equal(png, Served(photo));
            // A text/plain file is refused.
            Assert.Equal("上传图片为空2!", (string)Upload("SubImage", "text/plain").Json["msg"]);
            var video = (string)Upload("SubVideo", "video/mp4", "WorkerCode", "W1", "OrganizeCode", "ORG1").Json["data"];
            // The video is saved under the posted organize, named after the worker.
            Assert.Matches(@"^http://127\.0\.0\.1:8080/Upload/Video/ORG1/W1_0_\d+\.mp4$", video);

            // The share code is a PNG named after the mobile.
            var code = (string)Harness.Http("/API/UserHandler.ashx?api=GetShareUrlCode&Mobile=13600000000").Json["data"];
            Assert.Equal("http://127.0.0.1:8080/Upload/MicroCode/Worker/13600000000.png", code);
            // The first four bytes of the served share code must match the first four of png.
            Assert.Equal(png.Take(4), Served(code).Take(4));
        }

        [Fact]
        public void ReferralStatsCountRecommendedWorkersAndTheirOrders()
        {
            Harness.Clear("sms_ConsumerRecommend", "sms_WorkOrder", "sms_worker");
            // R1 referred L1 and L2 on PlatType 1, L3 on 2, and L4 with none.
            Harness.Exec("insert into sms_ConsumerRecommend (RecommendMobile, LogonMobile, PlatType) values ('R1','L1','1'), ('R1','L2','1'), ('R1','L3','2'), ('R1','L4',NULL)");
            Harness.Exec("insert into sms_worker (WorkerCode, WorkerName) values ('L1', 'Sun')");
            // L1 has orders A and B, L2 has C, and L3 has D.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID, WorkerID) values ('A','L1'), ('B','L1'), ('C','L2'), ('D','L3')");
            var stats = Get("api=GetRecommendIndex&Mobile=R1").Json["data"];
            // 2|10|3 means two PlatType-1 referrals, a reward of 2 × 5, and the 2 + 1 orders of L1
            // and L2. L3's order D is left out along with its referral.
            Assert.Equal("2|10|3", stats["RecommendCount"] + "|" + stats["RewardAmount"] + "|" + stats["OrderCount"]);

            var list = Get("api=GetConsumerList&Mobile=R1").Json["data"];
            Assert.Equal(2, list.Count());
            // The title "Su" matches Sun's name; his commission is 5 and his orderCount is 2, from
            // A and B.
            var sun = Get("api=GetConsumerList&Mobile=R1&title=Su").Json["data"].Single();
            Assert.Equal("L1|Sun|5|2", sun["LogonMobile"] + "|" + sun["Name"] + "|" + sun["commission"] + "|" + sun["orderCount"]);
            // %25 is '%', and the test expects it to match nothing.
            Assert.Empty(Get("api=GetConsumerList&Mobile=R1&title=%25").Json["data"]);
        }

        [Fact]
        public void WorkerSeesHisRecommendLinkAndCounts()
        {
            var token = Harness.SignIn("W500", "ORG5");
            // The worker's mobile is set to W500, the value the orders below use as WorkerID.
            Harness.Exec("update sms_worker set Mobile='W500'");
            Harness.Clear("sms_WorkOrder", "sms_WorkerMemo", "sys_WebMessage", "sms_WXRepair", "sms_ConsumerAddress", "sys_userProvinceMap");
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID, WorkerID, Status, ReceivePoint, IsDistribution_CSM, DistributionType, DistributionStatus, ConsumerAddressId) values " +
                "('A','W500','613',NULL,NULL,NULL,NULL,NULL), ('B','W500','731',NULL,NULL,NULL,NULL,NULL), ('C',NULL,'608','ORG5','0',NULL,NULL,NULL), " +
                "('D',NULL,'608','ORG5','1',0,2,NULL), ('E',NULL,'608','ORG9','1',0,2,1)");
            Harness.Exec("insert into sms_ConsumerAddress (ID, Town) values (1, 'T1')");
            Harness.Exec("insert into sys_userProvinceMap (UserCode, ProvinceID) values ('ORG5', 'T1')");
            Harness.Exec("insert into sms_WorkerMemo (WorkerCode) values ('W500')");
            // Two messages for NW500, only one of them unchecked.
            Harness.Exec("insert into sys_WebMessage (ConsumerID, HasCheck) values ('NW500', 0), ('NW500', 1)");
            // Repair X1 belongs to ORG9, but its area T1 is mapped to ORG5 above.
            Harness.Exec("insert into sms_WXRepair (RepairOrder, Organize, Area, ServiceStatus) values ('X1','ORG9','T1','0')");
            var c = Get("api=WorkerCount&token=" + token).Json["data"]["workcount"];
            // countAccept 2 matches A and B, both assigned to W500. memoCount and
            // userWebMessageCount come from the one memo row and the one unchecked message.
            Assert.Equal("2|1|1|1|1|1|1", string.Join("|", new[] { "countAccept", "countConsumer", "foreignOrderCount", "unDistributeForeignOrderCount",
                "unhelpRepairCounts", "memoCount", "userWebMessageCount" }.Select(k => (string)c[k])));

            var qr = Get("api=WorkerQRCode&mobile=13800000001&token=" + token).Json["data"];
            // WorkerUrl carries the posted mobile as TJMobile on the shop page.
            Assert.Equal("http://127.0.0.1:8080/shop/index.html?url=oneself&TJMobile=13800000001", (string)qr["WorkerUrl"]);
        }

        [Fact]
        public void ShopPostsAPointsChange()
        {
            Harness.Clear("sys_config", "sms_Consumer", "sms_ConsumerIntegralHistory");
            // Callers must send this key.
            Harness.Exec("insert into sys_config (SettingCode, SettingValue) values ('IntegralKey', 'K1')");
            Harness.Exec("insert into sms_Consumer (ConsumerID, Name, Mobile, ConsumerIntegral) values ('C1', 'Zhou', '13500000000', 10), ('C2', 'Wu', '13500000002', 0)");
            Harness.Exec("update sms_Consumer set Tel='13500000003' where ConsumerID='C2'");
            // The raw body is compared: 10 + 5 = 15 points, and no second phone.
            Assert.Equal("{\"data\":1,\"info\":\"ok\",\"status\":0,\"NowIntegral\":15,\"IsMorePhone\":0,\"Contact\":\"\",\"ConsumerID\":\"C1\"}",
                Get("api=PostIntegralChangeInfo&Key=K1&Mobile=13500000000&Integral=5&NowIntegral=15&Type=1&OpenID=o1").Body);
            Assert.Equal(15, Harness.Scalar<int>("select ConsumerIntegral from sms_Consumer where ConsumerID='C1'"));
            // The change is also logged in the points history with its amount and type.
            Assert.Equal(5, Harness.Scalar<int>("select DoJiFen from sms_ConsumerIntegralHistory where InAcc='C1' and Type=1"));

            // A wrong key and an unknown mobile each get an error code in the body.
            Assert.Contains("NotRightKey", Get("api=PostIntegralChangeInfo&Key=bad&Mobile=13500000000").Body);
            Assert.Contains("NotFoundConsumer", Get("api=PostIntegralChangeInfo&Key=K1&Mobile=13599999999").Body);
            // A consumer with a second phone: the shop's points of it count when higher (IsNotRepeat).
            OLWorkOrder.ShopPoints["13500000003"] = 30;
            const string signIn = "api=PostIntegralChangeInfo&Key=K1&Mobile=13500000002&Integral=2&NowIntegral=20&Type=2&IsNotRepeat=1";
            var two = JObject.Parse(Get(signIn).Body);
            // 30 beats the posted 20, and adding 2 gives 32. Contact lists Tel then Mobile.
            Assert.Equal("32|13500000003,13500000002", two["NowIntegral"] + "|" + two["Contact"]);
            Assert.Equal(32, Harness.Scalar<int>("select ConsumerIntegral from sms_Consumer where ConsumerID='C2'"));
            // A second sign-in on the same day is refused.
            Assert.Contains("当日操作过签到", Get(signIn).Body);
        }

        [Fact]
        public void CouponTakenIsListedAndHandsOnTheWaitingOnes()
        {
            Harness.Clear("sms_ClientCashCouponList", "sms_Consumer", "sys_OrganizeAppSettings");
            // CC9 is valid for C1, CC8 has expired for C1, and CC7 belongs to C2.
            Harness.Exec("insert into sms_ClientCashCouponList (CashCouponID, DealCode, State, EndDate, ConsumerID) values ('CC9', 'D9', '0', @0, 'C1'), ('CC8', 'D8', '0', @1, 'C1'), ('CC7', 'D7', '0', @0, 'C2')",
                DateTime.Now.AddDays(5), DateTime.Now.AddDays(-1));
            // ExtraData lists only C1's unexpired waiting coupon, CC9.
            Assert.Equal("{\"data\":1,\"info\":\"ok\",\"status\":0,\"ExtraData\":[{ \"CashCouponID\":\"CC9\" , \"DealCode\":\"D9\" }]}",
                Get("api=PostCashCouponChangeInfo&ConsumerID=C1&CashCouponID=CC1&CashCouponName=Ten&ClientID=K&State=0&Months=2&OpenID=o1" +
                    "&CashCouponMoney=10&ClientMobile=13500000000&UseToMoney=100&CouponCode=R1").Body);
            // The handed-on coupon gets the posted ClientMobile.
            Assert.Equal("13500000000", Harness.Scalar<string>("select ClientMobile from sms_ClientCashCouponList where CashCouponID='CC9'"));
            Assert.Null(Harness.Scalar<string>("select ClientMobile from sms_ClientCashCouponList where CashCouponID='CC7'")); // another customer's

            // Links openid o1 to C1 so the coupon list can find its coupons.
            Harness.Exec("insert into sms_Consumer (ConsumerID, OpenID) values ('C1', 'o1')");
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo, Organize) values ('wxA', 'ORG1')");
            var coupon = Get("api=GetClientCashCoupon&APPID=wxA&openid=o1").Json["data"].Single(c => (string)c["CashCouponName"] == "Ten");
            // EndDate is today plus the posted two Months.
            Assert.Equal("Ten|" + DateTime.Now.AddMonths(2).ToString("yyyy-MM-dd") + "|10", coupon["CashCouponName"] + "|" + coupon["EndDate"] + "|" + coupon["CashCouponMoney"]);
        }
    }
}
