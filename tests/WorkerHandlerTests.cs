/*
 * Drives the WorkerHandler web API from end to end against a shared database and checks both its
 * JSON answers and the rows it leaves behind. The constructor empties the tables, signs in worker
 * Me for organize P1 and seeds the organize tree and the address codes. Each test then calls
 * handler actions through Harness (Get/Post) or over real HTTP to the running program (Http).
 * Requests are form key/value pairs built by F. TGet/TPost add Me's token for actions that need a
 * signed-in user. Ok and Data assert status "1" before anything reads the data.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Bralera.Messages;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, which these tests need because
    /// each constructor empties tables that other classes in the collection may share.
    /// </summary>
    [Collection("db")]
    public class WorkerHandlerTests
    {
        /// <summary>
        /// Me is both the mobile and the WorkerCode of the signed-in worker. Area is a
        /// slash-separated province/city/district path that the actions resolve against the
        /// sys_addressCode rows seeded below.
        /// </summary>
        const string Me = "13900000401", Area = "广东省/深圳市/南山区";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh sign-in token over
        /// freshly cleared tables.
        /// </summary>
        readonly string token;

        public WorkerHandlerTests()
        {
            // sms_worker is not in this list, so the update of Me's sms_worker row below works on
            // whatever row exists for him after SignIn.
            Harness.Clear("sms_SendMsg", "sms_WorkerArea", "sms_WorkerOrganize", "sys_organize", "sys_user", "sys_code", "sys_addressCode", "sms_materialType",
                "sys_userRoleMap", "sys_userOrganizeMap", "sys_userProvinceMap", "sys_userWarehouseMap", "sys_userServiceCategoryMap", "sys_warehouse",
                "sys_warehouseOrganizeMap", "sms_ConsumerRecommend", "sms_Announcement", "sms_WorkerSign", "sms_WorkerContractFee", "sms_WorkerContractFeePayList",
                "sms_material", "wsi_warehouseStock", "wsi_salesOut", "wsi_salesOutGoods", "wsi_badReturn", "wsi_badReturnGoods", "wsi_goodserial",
                "sms_WorkOrder", "sms_WorkOrderMaterials", "sms_VirtualMobileBind", "sys_EveryDayDateSign", "sms_ConsumerIntegralHistory", "sms_ConsumerStorageLog",
                "sms_WorkerMemo", "sms_WXRepair", "sms_TDSLocation", "sys_OrganizeAppSettings");
            // The token returned here is what TGet/TPost send as the "token" field.
            token = Harness.SignIn(Me, "P1");
            // Me becomes a station leader with zero points. The fee test later sets his points to
            // 1000 and checks how paying lowers them.
            Harness.Exec("update sms_worker set mobile=@0,IsStationLeader=1,WorkerPoints=0 where WorkerCode=@0", Me);
            // Ties Me's account to service point P1. The memo test later changes IsSelfView on
            // this row.
            Harness.Exec("insert into sys_user (UserCode,UserId,UserMobile,OrganizeCode,IsEnable) values (@0,@0,@0,'P1',1)", Me);
            // Company C1 (parent '0') with one service point P1 under it. Many assertions expect
            // these codes and names.
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,ParentCode,IsServicePoint,OrganizeID) values ('C1','Company','0',0,1),('P1','Point One','C1',1,2)");
            // The parent ids chain 0 → 44 → 4403 → 440305, so "广东省/深圳市/南山区" resolves to the ids
            // the tests assert, such as Town 440305 or the province map "44,4403,440305".
            Harness.Exec("insert into sys_addressCode (id,name,pid) values ('44','广东省','0'),('4403','深圳市','44'),('440305','南山区','4403')");
        }

        /// <summary>
        /// Pairs the arguments as key, value, key, value and URL-escapes each value. For example
        /// F("api","X","mobile","139") gives "api=X&amp;mobile=139". A null value becomes empty,
        /// and an odd last key is dropped because Length/2 rounds down.
        /// </summary>
        static string F(params string[] kv) =>
            string.Join("&", Enumerable.Range(0, kv.Length / 2).Select(i => kv[2 * i] + "=" + Uri.EscapeDataString(kv[2 * i + 1] ?? "")));
        /// <summary>
        /// Each call builds a new WorkerHandler, so no handler instance state carries from one
        /// request to the next.
        /// </summary>
        static Answer Get(params string[] kv) => Harness.Get(new WorkerHandler(), F(kv));
        static Answer Post(params string[] kv) => Harness.Post(new WorkerHandler(), "", F(kv));
        /// <summary>
        /// The token pair is appended last. F keeps argument order, so it becomes the final form
        /// field.
        /// </summary>
        Answer TGet(params string[] kv) => Get(kv.Concat(new[] { "token", token }).ToArray());
        Answer TPost(params string[] kv) => Post(kv.Concat(new[] { "token", token }).ToArray());
        /// <summary>
        /// Compares status as a string, so both "1" and the number 1 pass. On failure the whole
        /// answer is the assertion message. Returns data as text, or null when the answer has no
        /// data.
        /// </summary>
        static string Ok(Answer a) { Assert.True((string)a.Json["status"] == "1", a.ToString()); return a.Json["data"]?.ToString(); }
        /// <summary>
        /// Runs Ok first so a failed call stops the test before data is indexed.
        /// </summary>
        static JToken Data(Answer a) { Ok(a); return a.Json["data"]; }
        static T Q<T>(string sql, params object[] v) => Harness.Scalar<T>(sql, v);
        static void X(string sql, params object[] v) => Harness.Exec(sql, v);

        /// <summary>Asks the started program over HTTP (multipart when a file is given).</summary>
        static JObject Http(string query, byte[] file = null, string type = "image/png")
        {
            var url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("BRALERA_HTTP_PORT") ?? "8080") + "/API/WorkerHandler.ashx?" + query;
            using (var web = new WebClient())
            {
                try
                {
                    if (file == null)
                        return JObject.Parse(web.DownloadString(url));
                    // The boundary gets a fresh GUID so that it does not occur inside the uploaded
                    // bytes. The single part is named "f" with filename a.png and the given
                    // content type.
                    var boundary = "b" + Guid.NewGuid().ToString("N");
                    web.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                    var head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"f\"; filename=\"a.png\"\r\nContent-Type: " + type + "\r\n\r\n");
                    var tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                    // The body is head, then the raw file bytes, then the closing boundary.
                    // UploadData sends it as a POST, and the reply is read as UTF-8 JSON.
                    return JObject.Parse(Encoding.UTF8.GetString(web.UploadData(url, head.Concat(file).Concat(tail).ToArray())));
                }
                catch (WebException e) when (e.Response != null)
                {
                    // WebClient throws on a non-success HTTP status, but the error body still
                    // holds the handler's JSON, so it is parsed and returned. Failures with no
                    // response at all, such as a refused connection, still propagate.
                    using (var reader = new System.IO.StreamReader(e.Response.GetResponseStream()))
                        return JObject.Parse(reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Each index reads Data again, so the status is asserted before data.a and data.b are
        /// taken. In the sign-in test a is the points total and b the count of days in a row.
        /// </summary>
        static decimal[] Points(Answer a) => new[] { (decimal)Data(a)["a"], (decimal)Data(a)["b"] };

        /// <summary>
        /// Reads the code stored for the mobile in a successful sms_SendMsg row. The column is
        /// named Moblie as the table spells it.
        /// </summary>
        string SendCode(string mobile)
        {
            Ok(Post("api", "SendWorkerVerifyCode", "mobile", mobile, "keyvalue", "k", "createtime", "T1"));
            return Q<string>("select Code from sms_SendMsg where Moblie=@0 and IsSucceed=1", mobile);
        }

        [Fact]
        public void ANewWorkerRegisters()
        {
            // m registers in two steps. m2 registers in one WorkerReg call with m as its
            // recommender.
            const string m = "13911110001", m2 = "13911110002";
            // Lets step two turn IndustryParentType MT1 into its name.
            X("insert into sms_materialType (MaterialType,MaterialTypeName) values ('MT1','净水器')");
            var code = SendCode(m);
            // AliYunSMS.Sent records what was sent, so the last pair proves that the stored code
            // is the one sent to this mobile.
            Assert.Equal(AliYunSMS.Sent.Last(), new System.Collections.Generic.KeyValuePair<string, string>(m, code));
            // Step one stores the district id of Area (440305) for the worker and gives him a
            // WorkerNo starting with "WN".
            Ok(Post("api", "WorkerStepOne", "area", Area, "mobile", m, "vcode", code, "createtime", "T1"));
            Assert.Equal("440305", Q<string>("select Town from sms_WorkerArea where WorkerCode=@0", m));
            Assert.StartsWith("WN", Q<string>("select WorkerNo from sms_worker where WorkerCode=@0", m));

            Ok(Post("api", "WorkerStepTwo", "workercode", m, "Name", "张三", "WorkerShopType", "S1", "IndustryParentType", "MT1", "area", Area, "address", "科技园", "BankNo", "622"));
            // Step two marks the worker passed and stores the type name. His OrganizeName is the
            // new organize's code, "040101010101" followed by the mobile.
            Assert.Equal("passed|净水器|040101010101" + m, Q<string>("select concat(AuditState,'|',IndustryParentTypeName,'|',OrganizeName) from sms_worker where WorkerCode=@0", m));
            var id = Q<int>("select OrganizeID from sys_organize where OrganizeCode=@0", "040101010101" + m);
            // The organize row created by step two carries the worker's Name as OrganizeName,
            // while the worker row holds its code.
            Assert.Equal("张三", (string)Data(Get("api", "GetOrganizeInfo", "OrganizeID", id.ToString()))["OrganizeName"]);

            // A one-call registration with TuiMobile m records the recommendation, maps all three
            // area levels to the new organize and creates a warehouse whose code is the mobile.
            Ok(Post("api", "WorkerReg", "mobile", m2, "vcode", SendCode(m2), "createtime", "T1", "TuiMobile", m, "area", Area, "Name", "李四", "WorkerShopType", "S1"));
            Assert.Equal(m, Q<string>("select RecommendMobile from sms_ConsumerRecommend where LogonMobile=@0", m2));
            Assert.Equal("44,4403,440305", Q<string>("select group_concat(ProvinceID order by ProvinceID) from sys_userProvinceMap where UserCode=@0", "040101010101" + m2));
            Assert.Equal(m2, Q<string>("select WarehouseCode from sys_warehouse where OrganizeCode=@0", "040101010101" + m2));

            // A small PNG given as base64 is posted as a real multipart upload. The URL returned
            // is under /Upload/WorkOrder/{WorkerCode}/ with a 14-digit stamp, an index 0 and a
            // number.
            var upload = Http(F("api", "SubImage", "WorkerCode", m), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            Assert.Matches("^http://127.0.0.1:8080/Upload/WorkOrder/" + m + "/\\d{14}_0_\\d+.png$", (string)upload["data"]);
            // A one-byte text/plain part is refused with the empty-image message.
            Assert.Equal("上传图片为空2!", (string)Http(F("api", "SubImage", "WorkerCode", m), new byte[] { 1 }, "text/plain")["msg"]);

            // One code for each list. The answer shows the Worker and Unit lists give the Code
            // (S1, U1) as value, while the Job list gives the Value column ("worker").
            X("insert into sys_code (Code,CodeType,Text,Value,IsEnable,ParentCode) values ('S1','WorkerShopType','个人','',1,''),('U1','Unit','个','',1,'618'),('J1','WorkerJob','师傅','worker',1,''),('T1','NoticeTags','新品','',1,'')");
            var codes = Data(Get("api", "WorkerSysCode"));
            Assert.Equal("S1|U1|worker", codes["Worker"][0]["value"] + "|" + codes["Unit"][0]["value"] + "|" + codes["Job"][0]["value"]);
            // HeadImage holds two pipe-separated paths, the first one relative. NoticeKeyWords
            // names T1, which exists, and T9, which does not.
            X("insert into sms_Announcement (AnnouncementID,AnnouncementType,Title,Content,CreateDate,HeadImage,NoticeKeyWords) values ('A1','reg','政策','<img src=\"/upload/x.png\">',now(),'../../Upload/a.jpg|b.jpg','T1|T9')");
            // The answer rewrites "../../Upload/a.jpg" to an absolute /image/ URL. It keeps only
            // the tag that has a code, so Single holds, and it turns the img src inside Content
            // into an absolute /image/ URL too.
            var policy = Data(Get("api", "RegPolicy", "AnnouncementType", "reg"));
            Assert.Equal("http://127.0.0.1:8080/image/a.jpg", (string)policy["PicUrlList"][0]["PicUrl"]);
            Assert.Equal("新品", (string)policy["NoticeTagslist"].Single()["Text"]);
            Assert.Contains("http://127.0.0.1:8080/image/x.png", (string)policy["Content"]);
        }

        [Fact]
        public void RegistrationMistakesGetTheirAnswers()
        {
            // The mobile format is checked before any other field.
            Assert.Equal("手机号码格式错误", (string)Post("api", "SendWorkerVerifyCode", "mobile", "139").Json["msg"]);
            // A well-formed mobile without keyvalue and createtime gets the parameter error.
            Assert.Equal("获取参数错误", (string)Post("api", "SendWorkerVerifyCode", "mobile", "13911110003").Json["msg"]);
            var wrong = Post("api", "WorkerStepOne", "area", Area, "mobile", "13911110003", "vcode", "000000", "createtime", "T1");
            // A wrong verification code is answered with HTTP status 405 as well as the message.
            Assert.Equal(405, wrong.Status);
            Assert.Equal("验证码错误!", (string)wrong.Json["msg"]);
            // A valid code does not help a mobile that already belongs to a worker.
            var taken = Post("api", "WorkerReg", "mobile", Me, "vcode", SendCode(Me), "createtime", "T1");
            Assert.Equal("该手机号码已经注册，请确认", (string)taken.Json["msg"]);
            // Step two without WorkerShopType is refused before anything is written.
            Assert.Equal("请选择身份类型", (string)Post("api", "WorkerStepTwo", "workercode", Me).Json["msg"]);
            // An announcement type with no rows gives HTTP status 403.
            Assert.Equal(403, Get("api", "RegPolicy", "AnnouncementType", "none").Status);
        }

        [Fact]
        public void WorkerMaintainsHisProfile()
        {
            // RoleName holds a Position code, and GetWorkOrderInfo answers with that code's Text.
            X("update sms_worker set RoleName='R2' where WorkerCode=@0", Me);
            X("insert into sys_code (Code,CodeType,Text,IsEnable) values ('R2','Position','高级工程师',1),('I1','Industry','净水',1)");
            var info = Data(Get("api", "GetWorkOrderInfo", "WorkerCode", Me));
            Assert.Equal("高级工程师|Company", info["RoleName"] + "|" + info["OrganizeName"]);
            // An empty WorkerCode is refused.
            Assert.Equal("师傅信息错误", (string)Get("api", "GetWorkOrderInfo", "WorkerCode", "").Json["msg"]);

            // The two-level workarea is written to P1 as comma-joined names. IsDistribute "true"
            // is stored as 1, and Industry code I1 becomes its Text on the worker.
            Ok(TPost("api", "EditWorkerInfo", "workarea", "广东省/深圳市", "Name", "新名", "WorkerShopType", "S2", "IndustryParentType", "I1", "IsDistribute", "true"));
            Assert.Equal("新名|净水", Q<string>("select concat(WorkerName,'|',IndustryParentTypeName) from sms_worker where WorkerCode=@0", Me));
            Assert.Equal("1|广东省,深圳市", Q<string>("select concat(IsDistribute,'|',ManageAreaName) from sys_organize where OrganizeCode='P1'"));
            // The same edit without workarea leaves P1's ManageAreaName in place, and P1 has three
            // province map rows afterwards.
            Ok(TPost("api", "EditWorkerInfo", "Name", "新名", "WorkerShopType", "S2", "IndustryParentType", "I1")); // no work area sent: the areas stay
            Assert.Equal("广东省,深圳市|3", Q<string>("select concat(ManageAreaName,'|',(select count(*) from sys_userProvinceMap where UserCode='P1')) from sys_organize where OrganizeCode='P1'"));
            // With a token GetWorkerInfo returns a models list whose first City is 4403. Without a
            // token it looks up the WorkerNo field, which for Me matches his mobile.
            Assert.Equal("4403", (string)Data(TGet("api", "GetWorkerInfo"))["models"][0]["City"]);
            Assert.Equal("新名", (string)Data(Get("api", "GetWorkerInfo", "WorkerNo", Me))["model"]["WorkerName"]);

            // BankAccount is the first field checked.
            Assert.Equal("请输入开户名", (string)TPost("api", "EditPayInfo").Json["msg"]);
            Ok(TPost("api", "EditPayInfo", "BankAccount", "张", "OpeningBank", "银行", "BankNo", "622", "BankNoPic1", "a", "BankNoPic2", "b", "IDCardNumber", "44", "IDCardPic1", "c", "IDCardPic2", "d"));
            // Each pair of pictures is stored comma-joined, bank pictures and ID card pictures in
            // separate columns.
            Assert.Equal("a,b|c,d", Q<string>("select concat(BankNoPic,'|',IDCardPic) from sms_worker where WorkerCode=@0", Me));

            // The end time is ten days and one hour ahead, so the remaining time is still over ten
            // whole days when the request runs, and the answer is "10".
            X("insert into sms_WorkerOrganize (WorkerCode,OrganizeCode,IsDeleted,ServiceEndTime) values (@0,'P1',0,@1)", Me, DateTime.Now.AddDays(10).AddHours(1));
            Assert.Equal("10", Ok(TGet("api", "GetWorkerLeftDay")));

            // The answer's data is the new sign's RowId, which the delete below uses.
            var row = Ok(TPost("api", "AddWorkerSign", "SignName", "sig-data"));
            Assert.Equal("sig-data", (string)Data(TPost("api", "GetWorkerSign"))[0]["text"]);
            Ok(TPost("api", "DelWorkerSign", "RowId", row));
            Assert.Equal(0, Q<int>("select count(*) from sms_WorkerSign"));
            // A sign owned by another worker. Deleting it answers ok, but the row count shows it
            // stays.
            X("insert into sms_WorkerSign (RowId,WorkerCode,SignName) values ('S9','13900000499','other')");
            Ok(TPost("api", "DelWorkerSign", "RowId", "S9"));
            Assert.Equal(1, Q<int>("select count(*) from sms_WorkerSign"));

            // The QR picture path is built from the organize code P1 and Me's mobile.
            Assert.Equal("http://127.0.0.1:8080/UploadImg/MicroSoftQR/P1/" + Me + ".jpg", (string)Data(TPost("api", "GetWorkertQRCode"))["WXSharePic"]);
            // Sent over real HTTP. Even with an APPID of "none" the data is an object with the
            // poster URL. The assertion message prints the whole answer.
            var poster = Http(F("api", "GetServicePointCode", "organizecode", "P1", "APPID", "none", "token", token));
            Assert.True(poster["data"].Type == Newtonsoft.Json.Linq.JTokenType.Object, poster.ToString());
            Assert.Equal("http://127.0.0.1:8080/UploadImg/ServicePoint/P1/poster_P1.jpg", (string)poster["data"]["QRCodePic"]);
        }

        [Fact]
        public void WorkerPaysHisServiceFee()
        {
            // R1 is enabled with 100 full and 20 reduced. R2 is disabled.
            X("insert into sms_WorkerContractFee (RuleNo,RuleName,FullAmount,AmountReduced,IsEnable) values ('R1','年费',100,20,1),('R2','停用',0,0,0)");
            // An unpaid service period for Me at P1 that ends in five days.
            X("insert into sms_WorkerOrganize (WorkerCode,OrganizeCode,IsPay,IsDeleted,ServiceEndTime) values (@0,'P1',0,0,@1)", Me, DateTime.Today.AddDays(5));
            // Only the enabled rule is listed.
            Assert.Equal("R1", (string)Data(Get("api", "GetContractFee", "Mobile", Me)).Single()["RuleNo"]);

            // With trueMoney 300 and rule R1 the pay row stores 280 (300 minus R1's 20 reduction)
            // with PayStatus '1012'. The answer's data is the FeeID.
            var fee = Ok(Get("api", "SubmitWorkerContractFeePay", "Mobile", Me, "RuleNo", "R1", "id", "0", "trueMoney", "300"));
            Assert.Equal(280m, Q<decimal>("select PayMoney from sms_WorkerContractFeePayList where FeeID=@0 and PayStatus='1012'", fee));
            // Paying over HTTP returns the same orderNum and a package value starting
            // "prepay_id=".
            var pay = Http(F("api", "PayWorkerContractFeePay", "orderNum", fee, "openid", "o1"))["data"];
            Assert.Equal(fee, (string)pay["orderNum"]);
            Assert.StartsWith("prepay_id=", (string)pay["package"]);
            Assert.Equal("该预存方案还未启用或充值失败，请联系管理员!", (string)Get("api", "SubmitWorkerContractFeePay", "Mobile", Me, "RuleNo", "R2", "id", "0", "trueMoney", "1").Json["msg"]);
            // An unknown station leader mobile gives the same message whether the organize id is 0
            // or an id that does not exist.
            foreach (var id in new[] { "0", "99" }) // no station leader with this mobile, no such organize id
                Assert.Equal("电话和机构信息不可为空！", (string)Get("api", "SubmitWorkerContractFeePay", "Mobile", "13900000999", "RuleNo", "R1", "id", id, "trueMoney", "1").Json["msg"]);

            Assert.Empty(Data(TGet("api", "PayList")));
            // Calls the service's notify directly, as a payment callback would. This makes the fee
            // show in PayList and moves the unpaid period's end one year past its old end.
            new sms_WorkerContractFeePayListService().PayNotify(fee, "o1");
            Assert.Equal(fee, (string)Data(TGet("api", "PayList")).Single()["FeeID"]);
            Assert.Equal(DateTime.Today.AddDays(5).AddYears(1), Q<DateTime>("select ServiceEndTime from sms_WorkerOrganize where IsPay=1"));

            X("update sms_worker set WorkerPoints=1000 where WorkerCode=@0", Me);
            // With 1000 points, trueMoney 5 and IntegralNum 600 the fee is paid at once. Points
            // fall to 500, not by the 600 sent.
            var byPoints = Data(TPost("api", "SubmitWorkerContractFeePay", "trueMoney", "5", "IntegralNum", "600"));
            Assert.Equal("true", (string)byPoints["IsPaySuccess"]);
            Assert.Equal(500m, Q<decimal>("select WorkerPoints from sms_worker where WorkerCode=@0", Me));
            // The zero-amount pay call for the points-paid FeeID answers "1".
            Assert.Equal("1", Ok(Post("api", "PayWorkerContractFeeZero", "orderNum", (string)byPoints["FeeID"])));
            // With 500 points left the same request asking 500 points is refused.
            Assert.Equal("积分不够无法进行支付,请重新进行操作", (string)TPost("api", "SubmitWorkerContractFeePay", "trueMoney", "5", "IntegralNum", "500").Json["msg"]);
        }

        [Fact]
        public void WorkerRequisitionsAndReturnsMaterials()
        {
            // Me's warehouse may hold stock worth up to 1000.
            X("insert into sys_warehouse (WarehouseCode,MoneyLimited) values (@0,1000)", Me);
            X("insert into sms_material (MaterialCode,MaterialName,SalePrice,UsedBrand,Unit) values ('M1','滤芯',50,'B1','U1'),('M2','龙头',100,'B2','U1')");
            // Me has 5 of M1 (4 normal, 1 recovered) at 50 each. Another worker has 2 normal.
            X("insert into wsi_warehouseStock (WorkerCode,MaterialCode,Num,NormalNum,RecoveryNum,UnitPrice) values (@0,'M1',5,4,1,50),('13900000402','M1',2,2,0,50)", Me);
            // Both workers are placed under P1 so the all-workers stock query finds two rows for
            // M1.
            X("update sms_worker set OrganizeName='P1' where WorkerCode=@0", Me);
            X("insert into sms_worker (WorkerCode,WorkerName,OrganizeName) values ('13900000402','B','P1')");
            Assert.Equal(1000m, (decimal)Data(TGet("api", "GetWorkerLimitedMoney"))["data"]);
            var less = Data(TGet("api", "GetLessMoneyLimited"));
            // The stock value of 200 matches Me's four normal M1 units at 50 each.
            Assert.Equal(new[] { 1000m, 200m }, new[] { (decimal)less["limited"], (decimal)less["stock"] });

            // Two M2 at 100 create a sales-out bill in status 728 with TotalMoney 200.
            Assert.Equal("1", Ok(TGet("api", "ApplyMaterial", "material", "[{\"MaterialCode\":\"M2\",\"Num\":2,\"SalePrice\":100}]", "WorkOrderID", "WO1", "remark", "r")));
            var bill = Q<string>("select BillNo from wsi_salesOut where WorkerID=@0 and Status='728' and TotalMoney=200", Me);
            Assert.Equal(bill, (string)Data(TGet("api", "GetWorkerApply"))["rows"].Single()["BillNo"]);
            // The bill is moved to 730 and code 731 is seeded, so ApplyChecked has a status to
            // move it to.
            X("update wsi_salesOut set Status='730'");
            X("insert into sys_code (Code,CodeType,Value) values ('731','SalesOutStatus','Checked')");
            Ok(TPost("api", "ApplyChecked", "BillNo", bill));
            Assert.Equal("731", Q<string>("select Status from wsi_salesOut"));

            Assert.Equal("M1", (string)Data(TGet("api", "GetWorkerStock", "neworold", "new"))["rows"].Single()["MaterialCode"]);
            Assert.Equal("滤芯", (string)Data(TGet("api", "GetWorkerAllStock", "type", "2", "key", "滤"))["rows"].Single()["MaterialName"]);
            // Four units pass and five fail, which matches the four normal units.
            Assert.Equal("true|false", Ok(TGet("api", "CheckWorkerStock", "materialCode", "M1", "num", "4")) + "|" + Ok(TGet("api", "CheckWorkerStock", "materialCode", "M1", "num", "5")));
            Assert.Equal(2, Data(TPost("api", "GetOneMaterialALLWorkerStock", "MaterialCode", "M1")).Count());

            // Recycling one M1 of group 578 lowers RecoveryNum from 1 to 0.
            Ok(TGet("api", "ApplyMaterialRecycle", "material", "[{\"MaterialCode\":\"M1\",\"Num\":1,\"MaterialGroup\":\"578\"}]", "WorkOrderID", "WO1"));
            Assert.Equal(0m, Q<decimal>("select RecoveryNum from wsi_warehouseStock where WorkerCode=@0", Me));
            Assert.Single(Data(TGet("api", "GetWorkerBackApply"))["rows"]);

            // WO1 belongs to Me and WO3 to another worker. WO2 has no work order row.
            X("insert into sms_WorkOrder (WorkOrderID,WorkerID) values ('WO1',@0),('WO3','13900000402')", Me);
            X("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Num) values ('WO1','M2',1),('WO2','M1',3),('WO3','M2',1)");
            Ok(TPost("api", "DelWorkerMaterial", "workorderid", "WO1", "materialcode", "M2"));
            Ok(TPost("api", "DelWorkerMaterial", "workorderid", "WO3", "materialcode", "M2")); // another technician's order keeps it
            Assert.Equal(1, Q<int>("select count(*) from sms_WorkOrderMaterials where BillNo='WO3'"));
            // Removing WO3's row leaves WO2's material as the only one.
            X("delete from sms_WorkOrderMaterials where BillNo='WO3'");
            // Settling WO2 (three M1) lowers Me's normal stock from 4 to 1 and keeps the WO2
            // material row.
            Assert.Equal("1", Ok(TGet("api", "UpdateStockTest", "workOrderId", "WO2")));
            Assert.Equal(1m, Q<decimal>("select NormalNum from wsi_warehouseStock where WorkerCode=@0", Me));
            Assert.Equal(1, Q<int>("select count(*) from sms_WorkOrderMaterials"));

            // A serial row of group 577 for another mobile. The "test" action counts it without
            // any token.
            X("insert into wsi_goodserial (WorkerCode,MaterialCode,Num,MaterialGroup) values ('13800000000','M1',1,'577')");
            Assert.Equal("1", (string)Data(Get("api", "test", "type", "1"))["total"]);
        }

        [Fact]
        public void MaterialRulesRefuseAndWriteNothing()
        {
            // A limit of 300 against stock worth 100 (2 × 50) leaves 200 that can still be drawn.
            X("insert into sys_warehouse (WarehouseCode,MoneyLimited) values (@0,300)", Me);
            X("insert into wsi_warehouseStock (WorkerCode,MaterialCode,Num,NormalNum,RecoveryNum,UnitPrice) values (@0,'M1',2,2,0,50)", Me);
            X("insert into sms_material (MaterialCode,MaterialName,SalePrice) values ('M2','龙头',100)");
            // Three M2 at 100 make 300, which exceeds the 200.00 still available.
            var over = TGet("api", "ApplyMaterial", "material", "[{\"MaterialCode\":\"M2\",\"Num\":3,\"SalePrice\":100}]");
            Assert.Equal("师傅剩余额度不足！[当前可调配额度：200.00]", (string)over.Json["msg"]);
            // the price is the material's own, whatever the app sends
            Assert.Equal((string)over.Json["msg"], (string)TGet("api", "ApplyMaterial", "material", "[{\"MaterialCode\":\"M2\",\"Num\":3,\"SalePrice\":0}]").Json["msg"]);
            // A zero quantity is refused with the request error.
            Assert.Equal("领料单申请报错", (string)TGet("api", "ApplyMaterial", "material", "[{\"MaterialCode\":\"M2\",\"Num\":0}]").Json["msg"]);
            // None of the refused requests wrote a bill.
            Assert.Equal(0, Q<int>("select count(*) from wsi_salesOut"));
            // Recycling three M1 when only two exist fails and leaves NormalNum at 2.
            Assert.StartsWith("操作失败", (string)TGet("api", "ApplyMaterialRecycle", "material", "[{\"MaterialCode\":\"M1\",\"Num\":3}]").Json["msg"]);
            Assert.Equal(2m, Q<decimal>("select NormalNum from wsi_warehouseStock"));
            Assert.Equal("补货申请单异常", (string)TPost("api", "ApplyChecked", "BillNo", "NONE").Json["msg"]);
            // Without materialcode the delete is refused.
            Assert.Equal("操作失败", (string)TPost("api", "DelWorkerMaterial", "workorderid", "WO1").Json["msg"]);
        }

        [Fact]
        public void WorkerCallsAConsumerThroughAPrivacyNumber()
        {
            // A work order with a service point for the privacy-number calls.
            X("insert into sms_WorkOrder (WorkOrderID,ServicePoint) values ('WO5','04010101010101')");
            var bind = TGet("api", "VirtualAXBBind", "WorkOrderID", "WO5", "Mobile", "13800001111");
            // The number X sits at data.data.code and is stored as tel_x on an active binding for
            // that work order and mobile.
            var x = (string)bind.Json["data"]["data"]["code"];
            Assert.Equal(x, Q<string>("select tel_x from sms_VirtualMobileBind where WorkOrderID='WO5' and isbind=1 and tel_b='13800001111'"));
            // Binding the same work order and mobile again returns the same X and adds no row.
            Assert.Equal(x, (string)TGet("api", "VirtualAXBBind", "WorkOrderID", "WO5", "Mobile", "13800001111").Json["data"]["data"]["code"]);
            Assert.Equal(1, Q<int>("select count(*) from sms_VirtualMobileBind"));

            var id = Q<int>("select ID from sms_VirtualMobileBind");
            // The record lookup by binding ID returns a DownloadUrl ending in .mp3.
            Assert.EndsWith(".mp3", (string)Data(Get("api", "VirtualAXBBindRecord", "ID", id.ToString()))["Body"]["DownloadUrl"]);
            // The answer contains "success" and the binding's expiration is set to 18000.
            Assert.Contains("success", Ok(TGet("api", "BindingSecond", "WorkOrderID", "WO5")));
            Assert.Equal("18000", Q<string>("select expiration from sms_VirtualMobileBind"));
            Ok(TGet("api", "UpdateBinding", "WorkOrderID", "WO5", "mobile", "13800002222"));
            Assert.Equal("13800002222", Q<string>("select tel_b from sms_VirtualMobileBind"));
            Ok(TPost("api", "VirtualAXBUnBind", "WorkOrderID", "WO5"));
            // Unbinding keeps the row, sets isbind to 0 and stores a message that starts with the
            // unbind result.
            Assert.StartsWith("解绑：成功", Q<string>("select msg from sms_VirtualMobileBind where isbind=0"));
            // Both update and unbind answer the same message for a work order with no binding.
            Assert.Equal("找不到绑定信息", (string)TGet("api", "UpdateBinding", "WorkOrderID", "NONE").Json["msg"]);
            Assert.Equal("找不到绑定信息", (string)TGet("api", "VirtualAXBUnBind", "WorkOrderID", "NONE").Json["msg"]);
        }

        [Fact]
        public void ServicePointManagesItsStaff()
        {
            X("insert into sms_materialType (MaterialType,MaterialTypeName) values ('MT1','净水器')");
            // A worker is added with a shop type and material type. The clerk below needs neither.
            Ok(TGet("api", "AddWorker", "WorkerName", "李四", "Mobile", "13966660002", "WorkerShopType", "S1", "MaterialType", "MT1", "EmployeeType", "worker"));
            Ok(TGet("api", "AddWorker", "WorkerName", "文员", "Mobile", "13966660003", "EmployeeType", "clerk"));
            // Adding a clerk whose mobile already has an account is refused.
            Assert.Equal("亲，该文员账号已经存在，请联系服务商处理！", (string)TGet("api", "AddWorker", "Mobile", "13966660003", "EmployeeType", "clerk").Json["msg"]);
            // The new worker takes the service point's name P1 and MT1's type name.
            Assert.Equal("P1|净水器", Q<string>("select concat(OrganizeName,'|',IndustryParentTypeName) from sms_worker where WorkerCode='13966660002'"));
            var list = Data(TGet("api", "WorkerList"));
            // Names are sorted before comparing because the list order is not checked here, apart
            // from the first row's Leftday.
            Assert.Equal("李四,文员", string.Join(",", list.Select(w => (string)w["WorkerName"]).OrderByDescending(n => n)));
            Assert.Equal("7", (string)list[0]["Leftday"]);

            var no = Q<string>("select WorkerNo from sms_worker where WorkerCode='13966660002'");
            Ok(TPost("api", "EditWorker", "WorkerNo", no, "Name", "李四四", "Mobile", "13966660002", "EmployeeType", "worker"));
            var staff = Data(TGet("api", "GetServicePointWorker", "OrganizePoint", "P1")).Single();
            // After renaming, the staff list shows the new name with index "L".
            Assert.Equal("李四四|L", staff["name"] + "|" + staff["index"]);
            // The clerk edit has no WorkerNo and is found by mobile.
            Assert.Equal("1", Ok(TPost("api", "EditWorker", "Name", "文员二", "Mobile", "13966660003", "EmployeeType", "clerk")));

            // Deleting needs workertype.
            Assert.Equal("亲，请选择员工类型", (string)TPost("api", "DelWorker", "WorkerNo", no).Json["msg"]);
            // A WorkerNo of "N" followed by Me's mobile is treated as his own account and refused.
            Assert.Equal("亲，不能删除自己的账号信息", (string)TPost("api", "DelWorker", "WorkerNo", "N" + Me, "workertype", "worker").Json["msg"]);
            Ok(TPost("api", "DelWorker", "WorkerNo", no, "workertype", "worker"));
            Ok(TPost("api", "DelWorker", "WorkerNo", "13966660003", "workertype", "clerk"));
            // Deleting the worker only sets IsDeleted on his organize link, while deleting the
            // clerk removes his sys_user row.
            Assert.Equal("1|0", Q<string>("select concat(sum(IsDeleted),'|',(select count(*) from sys_user where UserCode='13966660003')) from sms_WorkerOrganize where WorkerCode='13966660002'"));
            Assert.Empty(Data(TGet("api", "WorkerList")));

            X("insert into sms_WorkOrder (WorkOrderID,WorkerID,Status) values ('W1',@0,'731'),('W2',@0,'731')", Me);
            // WorkerStatic counts Me's orders by status. 608 is 0 until an order received at P1
            // has that status.
            Assert.Equal("2|0", (string)Data(TGet("api", "WorkerStatic"))["731"] + "|" + Data(TGet("api", "WorkerStatic"))["608"]);
            X("insert into sms_WorkOrder (WorkOrderID,ReceivePoint,Status) values ('W3','P1','608')");
            Assert.Equal("1", (string)Data(TGet("api", "WorkerStatic"))["608"]);
            // A worker recommended by Me whose passed state is shown with its display name.
            X("insert into sms_worker (WorkerCode,WorkerName,TuiMobile,AuditState) values ('13966660004','推荐',@0,'passed')", Me);
            Assert.Equal("已审核", (string)Data(TPost("api", "GetWorkerTuiList")).Single()["AuditStateName"]);
        }

        [Fact]
        public void WorkerChecksInDailyAndReviewsPoints()
        {
            // With no IntegralSignIn codes, sign-in is off and the rule request gives HTTP status
            // 406.
            Assert.Equal("签到功能暂未开启", (string)TPost("api", "WorkerSignIn").Json["msg"]);
            Assert.Equal(406, TGet("api", "GetIntegralRule").Status);
            // Each Value is "days,points": 1 day gives 5 points, 3 days in a row give 20.
            X("insert into sys_code (Code,CodeType,Value,IsEnable) values ('IS1','IntegralSignIn','1,5',1),('IS2','IntegralSignIn','3,20',1)");
            Assert.Contains("连续签到3天获得20积分", (string)Data(TGet("api", "GetIntegralRule"))["sign"]);

            // The first sign-in answers with the 5 points it earned.
            Assert.Equal("5", Ok(TPost("api", "WorkerSignIn")));
            // Signing in again the same day adds no points, so the total stays 5.
            Assert.Equal(new[] { 5m, 2m }, Points(TPost("api", "WorkerSignIn")));
            X("update sys_EveryDayDateSign set AddTime=@0,ContinueDates=2", DateTime.Now.AddDays(-1));
            // With the last sign-in set to yesterday and a run of 2, today is day 3 and earns 20:
            // the total is 25 and the run is 3.
            Assert.Equal(new[] { 25m, 3m }, Points(TPost("api", "WorkerSignIn")));
            X("update sys_EveryDayDateSign set AddTime=@0", DateTime.Now.AddDays(-3));
            // A gap of days resets the run to 1 and earns 5, so the total is 30.
            Assert.Equal(new[] { 30m, 1m }, Points(TPost("api", "WorkerSignIn")));

            Assert.Equal(30m, (decimal)Data(TGet("api", "GetIntegralRuleRadio"))["workerIntegralCount"]);
            var history = Data(TGet("api", "GetIntegralList", "pageSize", "2"));
            // The points total is 30. The page of size 2 holds two of the three history rows.
            Assert.Equal(new[] { 30m, 2m, 3m }, new[] { (decimal)history["total"], history["rows"]["rows"].Count(), (decimal)history["rows"]["total"] });

            // W7 is paid offline (120) with an empty type name, and W8 by another type. Both
            // finish now, so both fall in the current month.
            X("insert into sms_WorkOrder (WorkOrderID,WorkerID,PayType,PayTypeName,GetUserFee,FinishDate) values ('W7',@0,'120','',100,@1),('W8',@0,'110','微信',50,@1)", Me, DateTime.Now);
            // A storage log of -30 for W7 marks the part paid from the consumer's balance.
            X("insert into sms_ConsumerStorageLog (SaleOrderNo,Type,PrestoreMoney) values ('W7','1351',-30)");
            var month = Data(TPost("api", "GetWorkerPerformance"))["currentMonth"]["rows"].Single(r => (string)r["PayType"] == "120");
            Assert.Equal("线下支付", (string)month["PayTypeName"]);
            // W7's own performance is 100, and the sum 150 adds W8's 50.
            Assert.Equal(new[] { 100m, 150m }, new[] { (decimal)month["Performance"], (decimal)month["SumPerformance"] });
            // The 100 splits into 70.00 cash and 30.00 balance, taken from the -30 storage log.
            Assert.Equal("其中现金支付：70.00,余额支付:30.00", (string)month["PayDemo"]);
        }

        [Fact]
        public void WorkerKeepsMemosRepairReportsAndTds()
        {
            var memo = Ok(TPost("api", "AddWorkerMemo", "Name", "王五", "Mobile", "13800003333", "area", "广东省/深圳市", "Address", "1号"));
            // The area names become ids 44 and 4403. DetailAddress joins the names and the address
            // with no separator.
            Assert.Equal("44|4403|广东省深圳市1号", Q<string>("select concat(Province,'|',City,'|',DetailAddress) from sms_WorkerMemo where MemoID=@0", memo));
            // Passing an existing MemoID updates that memo instead of adding one.
            Ok(TPost("api", "AddWorkerMemo", "MemoID", memo, "Name", "王六"));
            var list = Data(TPost("api", "GetWorkerMemoList", "keywords", "王"));
            // The keyword search finds the renamed memo, and both counts are 1.
            Assert.Equal("王六|1|1", list["List"][0]["Name"] + "|" + list["RecordCount"] + "|" + list["TotalNum"]);
            Assert.Equal("王六", (string)Data(TGet("api", "GetWorkerMemoDetail", "MemoID", memo))["Name"]);
            Ok(TPost("api", "FinishWorkerMemo", "MemoID", memo, "Remark", "done"));
            // Finishing sets Status 1 and stores the remark.
            Assert.Equal("1|done", Q<string>("select concat(Status,'|',FinishRemark) from sms_WorkerMemo"));
            Ok(TPost("api", "DeleteWorkerMemo", "MemoID", memo));
            // A deleted memo no longer shows in the list.
            Assert.Empty(Data(TPost("api", "GetWorkerMemoList"))["List"]);
            // another worker's memo is neither shown, finished nor deleted
            X("insert into sms_WorkerMemo (MemoID,WorkerCode,Name,Deleted,status) values ('WM9','13900000499','赵',0,0)");
            // Another worker's memo is hidden: the detail data is null.
            Assert.Equal(JTokenType.Null, Data(TGet("api", "GetWorkerMemoDetail", "MemoID", "WM9")).Type);
            Ok(TPost("api", "FinishWorkerMemo", "MemoID", "WM9", "Remark", "x"));
            Ok(TPost("api", "DeleteWorkerMemo", "MemoID", "WM9"));
            // The finish and delete calls answered ok, yet the row is unchanged.
            Assert.Equal("0|0", Q<string>("select concat(status,'|',Deleted) from sms_WorkerMemo where MemoID='WM9'"));
            // unless his account sees the memos of his organize's technicians, as the list does
            X("insert into sms_worker (WorkerCode,WorkerName,OrganizeName) values ('13900000499','赵','P1')");
            // Once the other worker is under P1 and Me's account has IsSelfView 0, the detail
            // shows his memo.
            X("update sys_user set IsSelfView=0 where UserCode=@0", Me);
            Assert.Equal("赵", (string)Data(TGet("api", "GetWorkerMemoDetail", "MemoID", "WM9"))["Name"]);

            // R1 belongs to P1. R2 belongs to P9 but was recommended by P1.
            X("insert into sms_WXRepair (RepairOrder,RepairID,ConsumerName,Organize,ServicePoint,RecommendOrganize,ServiceStatus) values ('R1','R1','甲','P1','P1','',1),('R2','R2','乙','P9','P9','P1',1)");
            // The own list shows the P1 order with a total count of 1. The foreign list finds the
            // order recommended by P1 by keyword.
            Assert.Equal("R1|1", Data(TGet("api", "GetUserRepairList"))["list"][0]["RepairOrder"] + "|" + Data(TGet("api", "GetUserRepairList"))["totalCount"]);
            Assert.Equal("R2", (string)Data(TGet("api", "GetForeignUserRepairList", "keywords", "乙"))["list"].Single()["RepairID"]);

            // A TDS of 0 is refused before location fields are checked.
            Assert.Equal("TDS值不符合规范", (string)TPost("api", "RecordTDSByWorker", "TDS", "0").Json["msg"]);
            var tds = new[] { "api", "RecordTDSByWorker", "TDS", "120", "Province", "广东省", "City", "深圳市", "Town", "南山区", "Street", "街", "Lng", "113.9", "Lat", "22.5" };
            // Taking the first 12 items drops the Lng and Lat pairs, which gives the coordinates
            // message.
            Assert.Equal("经纬度值不能为空", (string)TPost(tds.Take(12).ToArray()).Json["msg"]);
            Ok(TPost(tds));
            // The record's number starts with "LO". Town is resolved to 440305, and the address
            // joins the names with the street.
            Assert.Equal("440305|120|广东省深圳市南山区街", Q<string>("select concat(Town,'|',TDS,'|',DetailAddress) from sms_TDSLocation where TDSNo like 'LO%'"));
            // Recording the same place again is refused as already done.
            Assert.Equal("该地点的TDS录入采集成功，无需重复操作", (string)TPost(tds).Json["msg"]);
        }
    }
}
