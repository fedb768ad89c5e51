using System;
using System.IO;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>MallApi/AgentHandler: sign-in and menu, dealer onboarding, profile and team.</summary>
    [Collection("db")]
    public class AgentHandlerOrganizeTests
    {
        /// <summary>
        /// Each phone number also serves as the user's UserCode and UserId; App is the appid that
        /// MiniProgram codes are bound to.
        /// </summary>
        const string Hq = "13900001201", Dealer = "13900001202", Shop = "13900001203", App = "wxagentapp000001";

        /// <summary>
        /// xUnit builds a new instance for every Fact, so this reset and seed runs before each
        /// test.
        /// </summary>
        public AgentHandlerOrganizeTests()
        {
            // Every table the tests read or write is listed, so no test sees rows that another
            // test left behind.
            Harness.Clear("sys_user", "sys_organize", "sys_warehouse", "sys_warehouseOrganizeMap", "sms_SendMsg", "sys_userRoleMap", "sys_rolePermissionMap",
                "sys_code", "sms_AgentStandard", "sys_OrganizeAppSettings", "sys_WebMessage", "sys_userOrganizeMap", "sms_WorkerOrganize", "sms_AgentAccount", "psi_transferOut");
            // @0 and @1 bind positionally to Hq and Dealer, and each value fills UserCode, UserId
            // and UserMobile of its row.
            Harness.Exec("insert into sys_user (UserCode,UserId,UserMobile,UserName,OrganizeCode,IsEnable) values (@0,@0,@0,'HQ man','HQ',1),(@1,@1,@1,'Dealer','HQ01',1)", Hq, Dealer);
            // HQ's OrganizeID 7 is what SubmitOrganize's UperOrganize "7" refers to later; HQ01
            // hangs under HQ through UperOrganize.
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,UperOrganize,OrganizeLevel,OrganizeID,PointManageTel,IsValidPoint) values ('HQ','Head office','','1',7,@0,1),('HQ01','Dealer one','HQ','2',8,@1,1)", Hq, Dealer);
            // MoneyLimited 100 less UsedLimited 30 gives the "100.00 … 70.00" credit text that
            // NetLogin answers for HQ.
            Harness.Exec("insert into sys_warehouse (WarehouseCode,WarehouseName,MoneyLimited,UsedLimited,OrganizeCode) values ('WH','HQ store',100,30,'HQ')");
            Harness.Exec("insert into sys_warehouseOrganizeMap (WarehouseCode,OrganizeCode) values ('WH','HQ')");
            // A11 is a child of A1 carrying the url /buy, which yields the one-entry menu
            // "Stock>/buy" checked in the first test.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,ParentCode,IsEnable,Seq,Description,Value) values ('L1','NetPointLevel','Level one','',1,1,'','1'),"
                + "('L3','NetPointLevel','Level three','',1,3,'','3'),('A1','Agent','Stock','',1,1,'',''),('A11','Agent','Buy','A1',1,1,'/buy','')");
            Harness.Exec("insert into sms_AgentStandard (GUID,OrganizeLevel,OrganizeLevelName,BuyingPrice,RecommendPrize) values ('S1','1','Level one',0,5),('S3','3','Level three',0,2)");
        }

        /// <summary>
        /// The api key and optional token travel in the query string, while the body is serialised
        /// to JSON.
        /// </summary>
        static Answer Post(string key, object body, string token = null) =>
            Harness.Post(new AgentHandler(), "api=" + key + (token == null ? "" : "&token=" + token), JObject.FromObject(body).ToString(), "application/json");
        static Answer Get(string query) => Harness.Get(new AgentHandler(), query);
        /// <summary>
        /// The whole answer serves as the failure message, so a failed call shows what the handler
        /// returned.
        /// </summary>
        static JToken Ok(Answer a) { Assert.True((string)a.Json["status"] == "1", a.ToString()); return a.Json["data"]; }
        static string Msg(Answer a) => (string)a.Json["msg"];

        [Fact]
        public void AgentSignsInWithWeChatAndLoadsHisMenu()
        {
            Harness.Exec("insert into sys_userRoleMap (RoleCode,UserCode) values ('R',@0)", Dealer);
            Harness.Exec("insert into sys_rolePermissionMap (RoleCode,PermissionCode) values ('R','A1'),('R','A11')");
            // The code is one-time and bound to App, so PostCode can exchange it only once. That
            // exchange also creates the session that GetPhoneNumber needs; before it,
            // GetPhoneNumber returns null.
            var session = Ok(Get("api=PostCode&code=" + MiniProgram.Login(App, "oD")));
            Assert.Equal("oD", (string)session["openid"]);
            var phone = MiniProgram.GetPhoneNumber(App, "oD", Dealer);
            // The session key, cipher text and iv are base64 and may contain + / =, hence the
            // escaping in the query string.
            Assert.Equal(Dealer, (string)Ok(Get("api=GetUserPhone&session_key=" + Uri.EscapeDataString((string)session["session_key"])
                + "&encryptedData=" + Uri.EscapeDataString(phone[0]) + "&iv=" + Uri.EscapeDataString(phone[1]))));

            // The stored Password is set to exactly the string AuthLogin posts next, and the
            // sign-in binds openid oD to the dealer's MicroOpenID.
            Harness.Exec("update sys_user set Password='81aaec388138a8a2b5d0e79943c660c6' where UserCode=@0", Dealer);
            var login = Ok(Post("AuthLogin", new { mobile = Dealer, password = "81aaec388138a8a2b5d0e79943c660c6", openid = "oD" }));
            Assert.Equal("agent|Dealer one", login["Agent"]["Userlevel"] + "|" + login["Agent"]["OrganizeName"]);
            Assert.Equal("oD", Harness.Scalar<string>("select MicroOpenID from sys_user where UserCode=@0", Dealer));
            var menu = Ok(Get("api=GetMenuByRole&token=" + login["token"]));
            // Only A1 is a top-level entry, because A11 nests under it as its child, so the menu
            // has a single item.
            Assert.Equal("Stock>/buy", menu[0]["MenuName"] + ">" + menu[0]["ChildernMenuList"][0]["MenuUrl"]);
            Assert.Single(menu);
        }

        [Fact]
        public void LoginRulesCheckCodeAccountAndRole()
        {
            // TimeToken t1 is what NetLogin's createtime must match for code 1234 to be checked.
            Harness.Exec("insert into sms_SendMsg (GUID,Moblie,Code,TimeToken) values ('g1',@0,'1234','t1')", Hq);
            Assert.Equal("验证码错误!", Msg(Post("NetLogin", new { mobile = Hq, code = "9", createtime = "t1" })));
            Assert.Equal("信用额度:100.00,剩余:70.00", (string)Ok(Post("NetLogin", new { mobile = Hq, code = "1234", createtime = "t1" }))["Agent"]["Description"]);
            Assert.Equal("账号不存在，请联系管理员!", Msg(Post("AuthLogin", new { mobile = "13900009999", openid = "o" })));
            // A wrong password answers the same message as an unknown number, and HQ's MicroOpenID
            // stays null afterwards.
            Assert.Equal("账号不存在，请联系管理员!", Msg(Post("AuthLogin", new { mobile = Hq, password = "x", openid = "o" })));
            Assert.Null(Harness.Scalar<string>("select MicroOpenID from sys_user where UserCode=@0", Hq));
            // a salesman whose organize has no row signs in as a clerk
            Harness.Exec("insert into sys_user (UserCode,UserId,UserMobile,UserName,OrganizeCode,IsEnable) values ('13900001204','13900001204','13900001204','Sales','NOORG',1)");
            Harness.Exec("insert into sms_SendMsg (GUID,Moblie,Code,TimeToken) values ('g4','13900001204','4321','t4')");
            // NOORG has no sys_organize row, so the user signs in with Userlevel "saler".
            Assert.Equal("saler", (string)Ok(Post("NetLogin", new { mobile = "13900001204", code = "4321", createtime = "t4" }))["Agent"]["Userlevel"]);
            Assert.Equal("号码不能为空!", Msg(Post("ThirdLogin", new { openid = "o" })));
            // an unknown number signs in through ThirdLogin as a new clerk
            Assert.Equal("saler", (string)Ok(Post("ThirdLogin", new { mobile = Shop, name = "New", openid = "o3" }))["Agent"]["Userlevel"]);
            Assert.Equal("New", Harness.Scalar<string>("select UserName from sys_user where UserCode=@0 and IsEnable=1", Shop));
            // HQ has no sys_userRoleMap row, unlike the dealer in the first test.
            Assert.Equal("该用户未设置角色!", Msg(Get("api=GetMenuByRole&token=" + Harness.SignIn(Hq, "HQ"))));
            Assert.Equal("手机号码格式错误", Msg(Get("api=SendVerifyCode&mobile=1390000")));
        }

        [Fact]
        public void OutletAppliesAndTheSuperiorApprovesIt()
        {
            // The new outlet gets code HQ02, the next one after HQ01 under HQ.
            Assert.Equal("新增:HQ02", (string)Ok(Post("SubmitOrganize", new { OrganizeName = "New shop", PointManageMan = "Zhao", PointManageTel = Shop,
                IsPractice = "0", OrganizeLevel = "3", UperOrganize = "7", MicroOpenID = "om", PicUrl = "p.jpg" })));
            var hq = Harness.SignIn(Hq, "HQ");
            var rows = Ok(Get("api=GetCheckOrganizeList&Status=1&token=" + hq))["rows"];
            Assert.Equal("HQ02|L3|Head office", rows[0]["OrganizeCode"] + "|" + rows[0]["OrganizeLevel"] + "|" + rows[0]["RecommandOrganizeName"]);
            Assert.Equal("1", (string)Ok(Post("AuditAgent", new { auditorganizecode = "HQ02", step = "1", ispass = "1" }, hq)));
            // After approval, the applicant's user belongs to HQ02, and a warehouse named HQ02
            // exists whose parent is HQ's warehouse WH.
            Assert.Equal("HQ02|WH", Harness.Scalar<string>("select concat(U.OrganizeCode,'|',W.ParentCode) from sys_user U join sys_warehouse W on W.WarehouseCode=U.OrganizeCode where U.UserCode=@0 and U.IsEnable=1", Shop));
            var profile = Ok(Get("api=GetOrganizeByCode&token=" + Harness.SignIn(Shop, "HQ02")));
            Assert.Equal("New shop|是", profile["OrganizeName"] + "|" + profile["IsPractice"]);
            // an appid that names no app of an organize reads no setting of its name
            Assert.Equal("Bralera", (string)Ok(Get("api=GetOrganize&OrganizeCode=HQ02&appid=MallWxAppSecret"))["data"]["AuthorizedUnit"]);
        }

        [Fact]
        public void ProfileTeamAndAuditRules()
        {
            // UperOrganize 99 matches no OrganizeID, so no superior is found.
            Assert.Equal("未设置经销商网点!", Msg(Post("SubmitOrganize", new { OrganizeName = "X", OrganizeLevel = "3", UperOrganize = "99" })));
            Assert.Equal("组织机构编码不能为空,请检查参数信息!", Msg(Post("SubmitOrganizeAuthentication", new { Type = "1" })));
            Ok(Post("SubmitOrganizeAuthentication", new { OrganizeCode = "HQ01", Type = "1", FRIDCardPic = "a.jpg|b.jpg" }));
            var dealer = Harness.SignIn(Dealer, "HQ01");
            Assert.Equal(2, Ok(Get("api=GetOrganizeByCode&token=" + dealer))["FRIDCardPicList"].Children().Count());
            Assert.Equal("无法审核，该经销商不是你的下级!", Msg(Post("AuditAgent", new { auditorganizecode = "HQ", step = "1", ispass = "1" }, dealer)));
            Ok(Post("UpdateOrganizeAddress", new { TakeGoodsPerson = "Qian", TakeGoodsPhone = "1", TakeGoodsAddress = "Road 9" }, dealer));
            Assert.Equal("Road 9", (string)Ok(Get("api=GetOrganizeAddress&token=" + dealer))["TakeGoodsAddress"]);
            Ok(Post("UpdateOrganize", new { FRBank = "ICBC", FRAccount = "6222" }, dealer));
            Assert.Equal("ICBC", (string)Ok(Get("api=GetOrganizeAccountByCode&token=" + dealer))["FRBank"]);

            var hq = Harness.SignIn(Hq, "HQ");
            Assert.Equal("拒绝审核成功", Msg(Post("AuditAgent", new { auditorganizecode = "HQ01", step = "1", ispass = "0" }, hq)));
            // A rejection leaves AuditState "4" on the dealer's organize.
            Assert.Equal("4", Harness.Scalar<string>("select AuditState from sys_organize where OrganizeCode='HQ01'"));
            // an outlet with no warehouse yet (as SubmitOrganize leaves it) has received nothing
            Assert.Equal(0m, (decimal)Ok(Get("api=MyTeamList&token=" + hq))["lastAdd"][0]["SumMoney"]);
            Assert.Equal(0m, (decimal)Ok(Get("api=MyTeamListByType&type=3&token=" + hq))[0]["SumMoney"]);
            // Warehouse WD, child of WH, is mapped to HQ01. Of the two transfers into it, only T1
            // with AuditState 'passed' counts, giving 50, not 59.
            Harness.Exec("insert into sys_warehouse (WarehouseCode,ParentCode) values ('WD','WH')");
            Harness.Exec("insert into sys_warehouseOrganizeMap (WarehouseCode,OrganizeCode) values ('WD','HQ01')");
            Harness.Exec("insert into psi_transferOut (BillNo,ReceiveWarehouse,TotalMoney,AuditState) values ('T1','WD',50,'passed'),('T2','WD',9,'wait')");
            var team = Ok(Get("api=MyTeamList&token=" + hq));
            Assert.Equal("HQ01 50.00", team["lastAdd"][0]["OrganizeCode"] + " " + (decimal)team["lastAdd"][0]["SumMoney"]);

            // the share poster is drawn by the hosted program from the background and the agent's code picture
            var root = Environment.GetEnvironmentVariable("BRALERA_WEB_ROOT");
            // The web root comes from BRALERA_WEB_ROOT; SharePic reads the background template and
            // the agent's code picture from these paths.
            Directory.CreateDirectory(root + "/MallApi/static/home");
            Directory.CreateDirectory(root + "/UploadImg/Agent/HQ/3");
            new System.Drawing.Bitmap(800, 1200).Save(root + "/MallApi/static/home/template.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            new System.Drawing.Bitmap(300, 300).Save(root + "/UploadImg/Agent/HQ/3/HQ.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            try
            {
                // Harness.Http is used here instead of Harness.Get so that the request reaches the
                // program hosted under the web root, which draws the poster file.
                var poster = Harness.Http("/MallApi/AgentHandler.ashx?api=SharePic&OrganizeLevel=3&nickname=N&token=" + hq);
                Assert.EndsWith("/UploadImg/Agent/HQ/3/poster_HQ.jpg", (string)poster.Json["data"]);
                Assert.True(File.Exists(root + "/UploadImg/Agent/HQ/3/poster_HQ.jpg"));
            }
            finally { Directory.Delete(root + "/MallApi/static", true); }
        }
    }
}
