/*
 * Exercises the mall work order web API against the test database. It covers SMS identification,
 * service point search, booking repairs, installs and trade-ins, filing work orders from partner
 * systems, tracking, evaluation, coupons, invoices and referrals. Each test starts from emptied
 * tables with one consumer C1 of organize ORG1, the service type and status codes, and a province
 * map sending district 350102 to point P1. Calls go through the handler by query string, and some
 * are signed with the same signing helper as IntegralShopHandlerTests. Map lookups, SMS and WeChat
 * calls run through stubs, whose records the tests read back.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using Bralera.Messages;
using Newtonsoft.Json.Linq;
using Stubs.QQMap;
using Xunit;
using MallWorkOrder = Bralera.Web.WebAPI.MallApi.WorkOrderHandler;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// In the "db" collection, so xUnit runs it one test at a time with the other suites that clear
    /// the same tables.
    /// </summary>
    [Collection("db")]
    public class MallWorkOrderHandlerTests
    {
        /// <summary>
        /// Fixed when the class is first used and compared with keys whose date part the handler
        /// takes at call time.
        /// </summary>
        private static readonly string Day = DateTime.Now.ToString("yyMMdd");

        /// <summary>
        /// The query after "api=" is sent raw, so callers must encode any value holding '&amp;',
        /// '+' or non-ASCII text themselves.
        /// </summary>
        private static Answer Call(string query) => Harness.Get(new MallWorkOrder(), "sign=s&api=" + query);
        private static JToken Data(string query) => Call(query).Json["data"];
        private static string Msg(string query) => (string)Call(query).Json["msg"];
        private static string E(string value) => HttpUtility.UrlEncode(value);
        /// <summary>
        /// The pairs are signed exactly as written and sent unencoded, so values must not need URL
        /// encoding.
        /// </summary>
        private static Answer Signed(string api, params string[] pairs) =>
            Harness.Get(new MallWorkOrder(), "api=" + api + "&" + string.Join("&", pairs) + "&sign=" + IntegralShopHandlerTests.Sign(pairs));
        /// <summary>The random SendVerifyCode expects: MD5 of its own address with the mobile, and the salt.</summary>
        private static string Random(string mobile) => string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(
            System.Text.Encoding.UTF8.GetBytes("WorkOrderHandler.ashx?api=SendVerifyCode&mobile=" + mobile + "SIGN_SALT_PLACEHOLDER")).Select(b => b.ToString("x2")));
        /// <summary>
        /// Every field ApplyService signs over, empty ones included, since all of them take part in
        /// the signature.
        /// </summary>
        private static readonly string[] ApplyFields = { "ClientID=T1", "ProID=", "FactoryWO=F1", "DeviceBrand=Bralera", "ServiceType=2", "DeviceSUK=X1", "BuyTime=",
            "Name=Wu", "Mobile=13800000005", "ServiceTime=", "Address=福州市鼓楼区五四路1号", "Seller=S", "MaterialJson=", "NonceStr=1", "Remark=" };
        /// <summary>ApplyService signed over all its fields, those of the same name in changes taking their place.</summary>
        private static Answer Apply(params string[] changes)
        {
            // A change replaces the default field of the same name, matched on the text before the
            // first '='.
            var fields = ApplyFields.Select(f => changes.FirstOrDefault(c => c.Split('=')[0] == f.Split('=')[0]) ?? f).ToArray();
            // Values are URL-encoded in the query but signed as raw text, so the handler must
            // check the signature after decoding.
            return Harness.Get(new MallWorkOrder(), "api=ApplyService&" + string.Join("&", fields.Select(f => f.Split('=')[0] + "=" + E(f.Substring(f.IndexOf('=') + 1))))
                + "&sign=" + IntegralShopHandlerTests.Sign(fields));
        }

        public MallWorkOrderHandlerTests()
        {
            // Both constructor and xUnit's instance-per-test run this before every test, so no
            // test sees another's rows.
            Harness.Clear("sms_SendMsg", "sms_Consumer", "sms_ConsumerAddress", "sys_organize", "sms_WorkOrder", "sms_worker", "sms_ServiceStandard",
                "sms_ServiceStandardOtherFee", "sys_code", "sms_product", "sys_addressCode", "sms_WXRepair", "sms_WXRepairGoods", "sms_ClientCashCouponList",
                "sms_CashCoupon", "sys_WebMessage", "sys_WebMessageSetting", "sys_user", "sys_userProvinceMap", "sms_DeviceRecord", "sys_WXPushRecord",
                "sys_WXPushLog", "sms_MallConsumerMap", "sms_material", "sms_materialType", "sms_ConsumerDemand", "sms_ReplacementWarranty", "sms_WXInvoice",
                "sms_WorkReview", "sms_serviceLog", "sms_WorkOrderInfo", "sms_WorkOrderMaterials", "sms_WorkOrderProducts", "sys_OrganizeAppSettings",
                "sms_ConsumerRecommend", "sys_OrganizeServiceCategoryMap", "sys_faultReason", "app_error_log");
            // Maps app id wxapp1 to organize ORG1, used where a call passes APPID=wxapp1.
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo, MerchantSecretKey, Organize) values ('wxapp1', 'sec1', 'ORG1')");
            Harness.Exec("insert into sms_Consumer (ConsumerID, Name, Mobile, Organize, Deleted) values ('C1', 'Li', '13800000001', 'ORG1', 0)");
            // Seq orders the status codes: 613 comes before 616 when they are listed.
            Harness.Exec("insert into sys_code (Code, CodeType, Text, IsEnable, Seq) values ('116','ServiceType','安装',1,1), ('118','ServiceType','维修',1,2), " +
                "('1277','ServiceType','其他',1,3), ('616','WorkOrderStatus','完工',1,2), ('613','WorkOrderStatus','服务中',1,1), ('440','satisfaction','满意',1,1)");
            // Links point P1 to district 350102; area-based lookups and demand routing rely on it.
            Harness.Exec("insert into sys_userProvinceMap (UserCode, ProvinceID) values ('P1', '350102')");
        }

        /// <summary>Work order W1 (repair, finished, fee 150) and W2 (install, in service) of consumer C1, W1 by technician WK1 and linked to booking R1.</summary>
        private static void Orders()
        {
            // Address 7 is the one both orders point at.
            Harness.Exec("insert into sms_ConsumerAddress (ID, ConsumerID, DetailAddress, deleted) values (7, 'C1', 'Road 1', 0)");
            // The Pic path is stored relative and is expected back as a full image URL.
            Harness.Exec("insert into sms_worker (WorkerCode, WorkerNo, WorkerName, Mobile, Pic) values ('WK1', 'N1', 'Zhang', '13700000000', '../../Upload/z.jpg')");
            // W1's UserFeeJson items add up to its GetUserFee: 100 + 50 = 150.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID, ConsumerID, ConsumerAddressId, ServiceType, RepairType, Status, WorkerID, IsInContract, GetUserFee, UserFeeJson, " +
                "CreateDate, DistributeDate, FinishDate) values ('W1', 'C1', 7, '118', '118', '616', 'WK1', '803', 150, @0, @1, @1, @1), " +
                "('W2', 'C1', 7, '116', '116', '613', null, null, 0, null, @2, @1, null)",
                "[{\"FeeItemName\":\"维修费\",\"FeeNum\":\"100\"},{\"FeeItemName\":\"远程费\",\"FeeNum\":\"50\"}]", DateTime.Now, DateTime.Now.AddDays(-1));
            // Booking R1 is in status 0 with a total of 150 and a coupon of 20.
            Harness.Exec("insert into sms_WXRepair (RepairOrder, Mobile, WorkOrderId, Type, ServiceStatus, totalPrice, couponPrice, CreateDate) " +
                "values ('R1', '13800000001', 'W1', '118', '0', 150, 20, @0)", DateTime.Now);
        }

        [Fact]
        public void ConsumerIdentifiesHimselfBySmsCode()
        {
            // With a valid random the send succeeds, but the code itself comes back empty and is
            // read from the SMS stub instead.
            Assert.Equal("", (string)Data("SendVerifyCode&mobile=13800000001&keyvalue=k&createtime=T1&random=" + Random("13800000001"))["verifycode"]);
            var code = AliYunSMS.Sent.Last().Value;
            // CheckCode finds the code through the createtime token of the send.
            Assert.Equal("验证成功", Msg("CheckCode&mobile=13800000001&keyvalue=" + code + "&createtime=T1"));
            // VeryCode checks by mobile and code alone.
            Assert.Equal("验证成功", Msg("VeryCode&mobile=13800000001&code=" + code));
            Harness.Exec("insert into sms_ConsumerAddress (ConsumerID, DetailAddress, deleted) values ('C1', 'Road 1', 0), ('C1', 'Old', 1)");
            // Only addresses not flagged deleted are returned, so Old is left out.
            Assert.Equal("Road 1", (string)Call("GetCustomInfoByPhone&Phone=13800000001").Json["ExtraData"].Single()["DetailAddress"]);
            Harness.Exec("update sms_ConsumerAddress set DetailAddress=@0 where deleted=0", "Road \"1\"");
            // The quotes come back intact after JSON serialization.
            Assert.Equal("Road \"1\"", (string)Call("GetCustomInfoByPhone&Phone=13800000001").Json["ExtraData"].Single()["DetailAddress"]);
            // a third code of the day is sent, not shown
            Data("SendVerifyCode&mobile=13800000001&keyvalue=k&createtime=T3&random=" + Random("13800000001"));
            // A fourth send of the day still answers an empty code.
            Assert.Equal("", (string)Data("SendVerifyCode&mobile=13800000001&keyvalue=k&createtime=T4&random=" + Random("13800000001"))["verifycode"]);
        }

        [Fact]
        public void WrongCodesAndNumbersAreRefused()
        {
            // A four-digit mobile fails the format check before the random is looked at.
            Assert.Equal("手机号码格式错误", Msg("SendVerifyCode&mobile=1380&keyvalue=k&createtime=T2"));
            // A random that does not match the expected hash is refused and logged.
            Assert.Equal("发送错误，已写入日志", Msg("SendVerifyCode&mobile=13800000002&keyvalue=k&createtime=T2&random=bad"));
            // Two failed sends are on record in sms_SendMsg by this point.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_SendMsg where IsSucceed=0"));
            // Leaving out random is refused the same way as a wrong one.
            Assert.Equal("发送错误，已写入日志", Msg("SendVerifyCode&mobile=13800000002&keyvalue=k&createtime=T2"));
            // An empty mobile fails the format check too.
            Assert.Equal("手机号码格式错误", Msg("SendVerifyCode&mobile=&keyvalue=k&createtime=T2"));
            var wrong = Call("CheckCode&mobile=13800000002&keyvalue=1&createtime=T2");
            // A wrong code is answered with HTTP status 405 as well as a message.
            Assert.Equal(405, wrong.Status);
            Assert.Equal("验证码错误!", (string)wrong.Json["msg"]);
            Assert.Equal("验证码错误!", Msg("VeryCode&mobile=13800000002&code=1"));
            // VeryCode needs both the mobile and the code.
            Assert.Equal("手机号码或验证码为空", Msg("VeryCode&mobile=13800000002"));
            // A trailing letter makes the number fail the format check.
            Assert.Equal("手机号码格式不正确！", Msg("GetCustomInfoByPhone&Phone=1380000000x"));
        }

        [Fact]
        public void ConsumerFindsAServicePointAndItsFees()
        {
            // P1 is near the query point and open for dispatch; P2 is far away; P3 is at the same
            // spot but has IsDistribute 0.
            Harness.Exec("insert into sys_organize (OrganizeCode, OrganizeName, PointAddress, PointManageMan, lat, lng, IsDistribute, Industry, IndustryName, FRAccountPic) values " +
                "('P1', 'Point 1', 'Gulou 8', 'Wang', '26.08', '119.30', 1, 'M1,M2', 'x', '../../Upload/fr.jpg'), ('P2', 'Far', 'Beijing', 'Zhao', '39.90', '116.40', 1, null, null, null), " +
                "('P3', 'Off', 'Gulou', 'Qian', '26.08', '119.30', 0, null, null, null)");
            Harness.Exec("insert into sms_materialType (MaterialType, MaterialTypeName) values ('M1', 'Purifier'), ('M2', 'Softener')");
            // One reviewed order of P1 gives it a service count of 1 and one review in its detail.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID, ServicePoint, ReceivePoint, HasWXReview, Respondents) values ('W1', 'P1', 'P1', 1, 'fast')");
            // A coordinate search returns only P1, as P2 is out of range and P3 not dispatching.
            var near = Data("GetServicePoint&latitude=26.081&longitude=119.301").Single();
            Assert.Equal("Point ", (string)near["OrganizeName"]);
            Assert.Equal("1", (string)near["serviceTimes"]);
            // Distances come back as text in metres.
            Assert.EndsWith("m", (string)near["distanceStr"]);
            // A keyword search matches the point name regardless of distance.
            Assert.Equal("P2", (string)Data("GetServicePoint&keywords=Far").Single()["OrganizeCode"]);
            // An area search finds P1 through the constructor's province map.
            Assert.Equal("P1", (string)Data("GetServicePoint&addressArea=350102").Single()["OrganizeCode"]);

            var detail = Data("GetServicePointDetail&organizeCode=P1");
            // The stored relative upload path is rewritten to the image host.
            Assert.Equal("http://127.0.0.1:8080/image/fr.jpg", (string)detail["detail"]["FRAccountPic"]);
            // IndustryName is built from the material type names of the Industry codes, not read
            // from the stored column.
            Assert.Equal("Purifier,Softener", (string)detail["detail"]["IndustryName"]);
            Assert.Equal("fast", (string)detail["dataList"].Single()["Respondents"]);
            Assert.Equal("1", (string)Data("GetServiceStatic")["servicepointcount"]);

            Harness.Exec("insert into sms_ServiceStandard (ID, FirstCategory, SecondCategory, ServiceType, Title, UnitPrice) values (5, 'F', 'S', '118', 'Repair', 80)");
            Harness.Exec("insert into sms_ServiceStandardOtherFee (ServiceStandardID, OtherFeeName, OtherFee) values (5, 'Far', 20)");
            // The standard is matched on both categories and the service type, and its extra fees
            // come with it.
            var fee = Data("GetServiceStandardFee&FirstCategory=F&SecondCategory=S&ServiceType=118");
            Assert.Equal("Repair", (string)fee["et"]["Title"]);
            Assert.Equal("Far", (string)fee["feeList"].Single()["OtherFeeName"]);
            // No standard exists for install, so the fee lookup is refused.
            Assert.Equal("无费用信息", Msg("GetServiceStandardFee&FirstCategory=F&SecondCategory=S&ServiceType=116"));

            // Only the install and repair service types are offered, in Seq order.
            Assert.Equal(new[] { "116", "118" }, Data("GetWorkOrderServiceType").Select(c => (string)c["Code"]));
            Harness.Exec("insert into sms_product (ProductCode, ProductName, Price, IsService, IsEnable, Deleted) values ('S1', '滤芯保养', 99, 1, 1, 0), ('S2', '安装', 50, 1, 1, 0)");
            // Only S1 is returned among the service products.
            Assert.Equal("S1", (string)Data("GetMaintainFees").Single()["ProductCode"]);
            Harness.Exec("insert into sys_addressCode (id, name, pid) values ('35', '福建省', '0'), ('3501', '福州市', '35'), ('350102', '鼓楼区', '3501'), ('11', '北京市', '0')");
            // The picker's top level holds the two provinces, those with pid 0.
            Assert.Equal(2, Data("GetMuiPickerAddress").Count());
            // Only Fujian's tree is built, down to its districts.
            Assert.Equal("鼓楼区", (string)Data("GetMuiPickerAddressToFujian").Single()["children"][0]["children"][0]["text"]);
        }

        [Fact]
        public void ConsumerBooksAServiceOrderWithACoupon()
        {
            // The coupon takes 20 off orders of at least 100.
            Harness.Exec("insert into sms_ClientCashCouponList (ClientMobile, ConsumerID, DealCode, State, UseToMoney, CashCouponMoney, EndDate) values ('13800000001', 'C1', 'D1', '0', 100, 20, @0)", DateTime.Now.AddDays(9));
            Harness.Exec("insert into sys_WebMessageSetting (ServiceName, UserCode) values ('WXWebMessageService', 'U1')");
            // A total of 150 reaches the threshold, so coupon D1 is offered.
            Assert.Equal("D1", (string)Data("SubmitOrderCoupon&Mobile=13800000001&totalPrice=150&organizeCode=ORG1").Single()["DealCode"]);
            // A total of 50 does not, so none is offered.
            Assert.Empty(Data("SubmitOrderCoupon&Mobile=13800000001&totalPrice=50&organizeCode=ORG1"));

            var order = "SubmitOrder&mobile=13800000001&serviceType=118&organizeCode=ORG1&totalPrice=150&couponCode=D1&address=Road&addressArea=Fuzhou" +
                "&goodsFormList=" + E("[{\"productType\":\"P9\",\"productName\":\"Filter\",\"quantity\":2}]");
            // The answer is the new booking number.
            var key = (string)Data(order);
            // Booking numbers are WX, the date as yyMMdd and a five-digit serial.
            Assert.Equal("WX" + Day + "00001", key);
            // TypeName is the text of service type 118, and the coupon's 20 is recorded as
            // couponPrice.
            Assert.Equal("维修", Harness.Scalar<string>("select TypeName from sms_WXRepair where RepairOrder=@0 and couponPrice=20 and ConsumerID='C1'", key));
            // The goods list is stored as rows linked to the booking.
            Assert.Equal(2, Harness.Scalar<int>("select quantity from sms_WXRepairGoods G join sms_WXRepair R on R.ID=G.WXRepairID where R.RepairOrder=@0", key));
            // Booking with the coupon marks it State 2.
            Assert.Equal("2", Harness.Scalar<string>("select State from sms_ClientCashCouponList"));
            // The web message goes to U1, the user set up for this service, stored in the
            // ConsumerID column.
            Assert.Equal("U1", Harness.Scalar<string>("select ConsumerID from sys_WebMessage where WorkOrderID=@0", key));
            // Below the threshold the coupon is refused.
            Assert.Equal("优惠券不满足满减!", Msg(order.Replace("totalPrice=150", "totalPrice=50")));
            // Repeating the original order fails because D1 is already used.
            Assert.Equal("优惠券已使用!", Msg(order));
            // A remark longer than the column makes the insert fail and answers a generic failure.
            Assert.Equal("预约失败!", Msg(order.Replace("&couponCode=D1", "") + "&remark=" + new string('x', 600))); // longer than the column

            // GetNewId numbers with the date as yyyyMM and a four-digit serial, unlike
            // SubmitOrder's keys.
            Assert.Equal("WX" + DateTime.Now.ToString("yyyyMM") + "0001", (string)Data("GetNewId&field=RepairOrder&prefix=WX"));
            // Stores the picture URLs on the booking and answers 1.
            Assert.Equal("1", (string)Data("UpdateImage&repairOrder=" + key + "&pUrls=a.jpg"));
            Assert.Equal("a.jpg", Harness.Scalar<string>("select Pic from sms_WXRepair where RepairOrder=@0", key));
        }

        [Fact]
        public void ConsumerAndSalesmanBookARepair()
        {
            // The device's address 8 lies in district 350102, which the province map ties to point
            // P1.
            Harness.Exec("insert into sms_ConsumerAddress (ID, ConsumerID, Town) values (8, 'C1', '350102')");
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo, ConsumerID, ConsumerAddressID) values ('D1', 'C1', 8)");
            Harness.Exec("insert into sys_user (UserCode, OrganizeCode) values ('U2', 'P1'), ('U3', 'P9')");
            // U2 of P1 handles repairs (118); U3 has no order type set.
            Harness.Exec("insert into sys_WebMessageSetting (ServiceName, UserCode, OrderType) values ('WXWebMessageService', 'U2', '118'), ('WXWebMessageService', 'U3', null)");
            // Push log L1 has no declarations yet; its record for D1 is type 4.
            Harness.Exec("insert into sys_WXPushLog (PushLogID, DeclarationNum) values ('L1', 0)");
            Harness.Exec("insert into sys_WXPushRecord (PushLogID, DeviceNo, type) values ('L1', 'D1', '4')");

            // Brand B1 is stored as its text, Bralera.
            Harness.Exec("insert into sys_code (Code, CodeType, Text) values ('B1', 'UsedBrand', 'Bralera')");
            // Mobile=null is the literal text, and the consumer's mobile is taken from the device
            // record.
            var repair = "SubmitRepair&DeviceNo=D1&Type=wx&Address=Road&pushLogId=L1&Mobile=null&Brand=B1&Model=X1";
            var key = (string)Data(repair);
            // Type=wx becomes service type 118, the push log id becomes the Source, and the
            // consumer comes from the device.
            Assert.Equal("13800000001", Harness.Scalar<string>("select Mobile from sms_WXRepair where RepairOrder=@0 and Type='118' and Source='L1' and ConsumerID='C1' and Brand='Bralera' and Model='X1'", key));
            // The booking's message goes to U2, P1's repair handler.
            Assert.Equal("U2", Harness.Scalar<string>("select ConsumerID from sys_WebMessage"));
            // Declaring from a push raises its count from 0 to 1 and flags the push record.
            Assert.Equal(1, Harness.Scalar<int>("select DeclarationNum from sys_WXPushLog"));
            Assert.True(Harness.Scalar<bool>("select IsDeclaration from sys_WXPushRecord"));
            // The same device cannot be booked twice.
            Assert.Equal("您已预约，请勿重复预约!", Msg(repair));
            var unrecorded = (string)Data("SubmitRepair&DeviceNo=D2&Type=wx&Address=Road&Mobile=13800000002"); // a device with no record
            // A device with no record is still booked under the number given.
            Assert.Equal("D2", Harness.Scalar<string>("select DeviceNo from sms_WXRepair where RepairOrder=@0", unrecorded));
            // Without a Type the booking is refused.
            Assert.Equal("未获取业务类型，请刷新页面重或拨打客服热线下单!", Msg("SubmitRepair&DeviceNo=D1"));

            // Salesman bookings give Type as text, 安装, which maps to service type 116.
            var sale = "SubmitRepairSaleMan&Mobile=13800000001&Type=安装&ContactMobile=13900000003&Model=X1&SaleManName=Sun&AddressArea=350102";
            var id = (string)Data(sale);
            // Salesman booking numbers use the date as yyyyMMdd with a four-digit serial.
            Assert.Equal("WX" + DateTime.Now.ToString("yyyyMMdd") + "0001", id);
            // Source is sales, and the area is stored as given.
            Assert.Equal("Sun", Harness.Scalar<string>("select SaleManName from sms_WXRepair where RepairOrder=@0 and Type='116' and Source='sales' and Area='350102' and ConsumerID='C1'", id));
            // This message goes to U3.
            Assert.Equal("U3", Harness.Scalar<string>("select ConsumerID from sys_WebMessage where WorkOrderID=@0", id));
            // A repeat of the same salesman booking is refused as well.
            Assert.Equal("您已预约，请勿重复预约!", Msg(sale));
        }

        [Fact]
        public void MallAndBiHuFileWorkOrders()
        {
            // Lets the QQMap stub resolve the test address to coordinates and its province, city
            // and district.
            QQMapService.AddPlace("福州市鼓楼区五四路1号", 119.31, 26.09, "福建省", "福州市", "鼓楼区");
            Harness.Exec("insert into sys_addressCode (id, name, pid) values ('35', '福建省', '0'), ('3501', '福州市', '35'), ('350102', '鼓楼区', '3501')");
            // Brand B1 is found by the lower-case code type here.
            Harness.Exec("insert into sys_code (Code, CodeType, Text) values ('B1', 'usedbrand', 'Bralera')");
            // X1 is material M1 of type 618, and X9 material M9 of type 619.
            Harness.Exec("insert into sms_material (MaterialCode, UsedBrand, Model, EquipmentType) values ('M1', 'B1', 'X1', '618'), ('M9', 'B1', 'X9', '619')");
            // Unsigned, the request fails verification before any field is checked.
            Assert.Equal("Verification Fail!", Msg("ApplyService&ClientID=T1&DeviceBrand=Bralera&ServiceType=2&DeviceSUK=X1&Name=Wu&Mobile=13800000005&Seller=S&NonceStr=1&Address=" + E("福州市鼓楼区五四路1号")));
            // Empty fields are refused by name, and no work order is written.
            Assert.Equal("DeviceBrand不可为空", (string)Apply("DeviceBrand=").Json["msg"]);
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_WorkOrder"));
            // A valid application answers 0.
            Assert.Equal("0", (string)Apply().Json["data"]);
            // ServiceType=2 becomes 118 with RepairType 1496, and DeviceSUK X1 resolves to
            // material M1.
            Assert.Equal("1496", Harness.Scalar<string>("select RepairType from sms_WorkOrder where ServiceType='118' and ProductNo='M1' and FactoryWO='F1' and Seller='S'"));
            // The consumer is created from the resolved address, with province 35 and district
            // 350102.
            Assert.Equal("350102", Harness.Scalar<string>("select Town from sms_Consumer where Mobile='13800000005' and Province='35'"));
            // Service types not known to ApplyService are refused.
            Assert.Equal("工单类型无法识别!", (string)Apply("ServiceType=9").Json["msg"]);
            // A model with no material row is refused.
            Assert.Equal("该设备不在服务范围或是设备型号有误,请联系客服进行处理!", (string)Apply("DeviceSUK=X2").Json["msg"]);
            // X9 exists but its equipment type 619 is refused with the same message.
            Assert.Equal("该设备不在服务范围或是设备型号有误,请联系客服进行处理!", (string)Apply("DeviceSUK=X9").Json["msg"]);
            // An address the map stub cannot resolve is refused.
            Assert.Equal("无法识别地址信息!", (string)Apply("Address=Nowhere").Json["msg"]);

            // BiHu orders take ServiceType as given and answer 0.
            Assert.Equal("0", (string)Data("AddWorkOrderFromBiHu&Name=Wu&Mobile=13800000005&Address=Road&ServiceType=117&OrderNo=BH1"));
            Assert.Equal("117", Harness.Scalar<string>("select ServiceType from sms_WorkOrder where FactoryWO='BH1' and Source='BiHu'"));
            // Name is checked first among the required fields.
            Assert.Equal("Name不可为空", Msg("AddWorkOrderFromBiHu&Mobile=13800000005&Address=Road&ServiceType=117"));
        }

        [Fact]
        public void ConsumerLeavesADemandAndAsksForATradeIn()
        {
            // AreaCode carries the area codes and names, separated by '|'.
            var demand = "GetConsumerDemand&Name=Li&Mobile=13800000001&Demand=Water&AreaCode=" + E("35,3501,350102|福建省,福州市,鼓楼区");
            Assert.Equal("1", (string)Data(demand));
            // The same demand is sent a second time.
            Data(demand);
            // Without APPID the demand goes to the point mapped to its district, P1.
            Assert.Equal("P1", Harness.Scalar<string>("select Organize from sms_ConsumerDemand where CityName='福州市'"));
            Assert.Equal("Water", (string)Data("GetConsumerDemandList&Mobile=13800000001").Single()["Demand"]);
            Data("GetConsumerDemand&Name=Li&Mobile=13800000001&Demand=Soft&APPID=wxapp1");
            // With APPID the demand goes to that app's organize instead.
            Assert.Equal("ORG1", Harness.Scalar<string>("select Organize from sms_ConsumerDemand where Demand='Soft'"));

            var warranty = "SubmitReplacementWarranty&Mobile=13800000001&ContactMobile=13800000001&Type=1&Name=Purifier&DeviceNo=D1";
            // The answer is the numeric row ID of the trade-in request.
            var id = (string)Data(warranty);
            // Trade-in numbers are YB, the date as yyyyMMdd and a four-digit serial.
            Assert.Equal("YB" + DateTime.Now.ToString("yyyyMMdd") + "0001", Harness.Scalar<string>("select WorkorderID from sms_ReplacementWarranty where ID=@0", int.Parse(id)));
            // The same trade-in cannot be requested twice.
            Assert.Equal("您已预约，请勿重复预约!", Msg(warranty));
        }

        [Fact]
        public void ConsumerUploadsPicturesAndSignsOverHttp()
        {
            // Uploads go over real HTTP because the handler reads the multipart file from the
            // request.
            var form = new MultipartFormDataContent();
            var png = new ByteArrayContent(Png());
            png.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
            form.Add(png, "file", "a.png");
            // The answer is the public URL of the stored image.
            var url = (string)Harness.Http("/MallApi/WorkOrderHandler.ashx?sign=s&api=UpLoadMiroImage&OpenID=o1", form).Json["data"];
            // Files are stored under a folder named after the OpenID.
            Assert.StartsWith("http://127.0.0.1:8080/Upload/WorkOrder/o1/", url);
            // The stored file can be fetched back at its URL.
            Assert.Equal(200, Harness.Http(url.Substring("http://127.0.0.1:8080".Length)).Status);
            // A request with no file is refused.
            Assert.Equal("上传图片为空!", (string)Harness.Http("/MallApi/WorkOrderHandler.ashx?sign=s&api=UpLoadMiroImage", new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>())).Json["msg"]);

            // The signature arrives as a base64 PNG data URL.
            Assert.Equal("1", (string)Data("UpLoadSignImage&workorderID=W9&src_data=" + E("data:image/png;base64," + Convert.ToBase64String(Png()))));
            // It is saved as the work order's name under Upload/Sign and linked as a usersign info
            // row.
            Assert.Equal("http://127.0.0.1:8080/Upload/Sign/W9.png", Harness.Scalar<string>("select Pic from sms_WorkOrderInfo where WorkOrderID='W9' and TypeCode='usersign'"));
        }

        [Fact]
        public void ConsumerTracksHisOrders()
        {
            Orders();
            // One log line on W1 is the progress GetWorkOrderProgress returns.
            Harness.Exec("insert into sms_serviceLog (WorkOrderID, ServiceStatus, Remark, OperateDate) values ('W1', '616', 'done', @0)", DateTime.Now);
            Harness.Exec("insert into sms_WorkOrderProducts (BillNo, Model, BrandName, SerialNum) values ('W1', 'X1', 'Bralera', 'SN1')");
            // Both of C1's orders are listed when the mobile and app are given.
            Assert.Equal(2, Data("GetWorkOrderList&Mobile=13800000001&APPID=wxapp1").Count());
            // The status filter keeps the finished W1, its name read from the status codes.
            Assert.Equal("完工", (string)Data("GetWorkOrderList&Mobile=13800000001&Status=616").Single()["StatusName"]);
            Assert.Equal("W1", (string)Call("GetUserWorkOrderList&Mobile=13800000001&ServiceType=118").Json["data"].Single()["WorkOrderID"]);
            var numbers = Call("GetUserWorkOrderNumberInfo&Mobile=13800000001").Json;
            // Counts are per service type; one install order exists.
            Assert.Equal(1, (int)numbers["data"].First(n => (string)n["ServiceType"] == "116")["Number"]);
            Assert.Equal(1, (int)numbers["ExtraData"]["OrderSum"]);
            var counts = Data("GetWorkOrderTypeCount&mobile=13800000001");
            // WxCount 1 is R1; the other two counts are fiveCount 0 and eightCount 1.
            Assert.Equal(new[] { "1", "0", "1" }, new[] { "WxCount", "fiveCount", "eightCount" }.Select(k => (string)counts[k]));
            // Statuses come in Seq order.
            Assert.Equal(new[] { "613", "616" }, Data("GetWorkOrderStatus").Select(c => (string)c["Code"]));

            var detail = Data("GetWorkOrderDetail&ServiceNumber=W1");
            // Detail joins the technician of W1.
            Assert.Equal("Zhang", (string)detail["WorkerName"]);
            Assert.Equal("SN1", (string)detail["Products"].Single()["SerialNum"]);
            // Progress must be signed, and it reads W1's service log.
            Assert.Equal("done", (string)Signed("GetWorkOrderProgress", "ServiceNumber=W1", "NonceStr=n").Json["data"].Single()["Remark"]);
            // Technicians are looked up by WorkerNo; W1 is their one finished order.
            Assert.Equal("1", (string)Data("GetWorkerInfo&WorkerID=N1")["FinishCount"]);
            // The relative picture path is rewritten to the image host.
            Assert.Equal("http://127.0.0.1:8080/image/z.jpg", (string)Data("GetWorkerByName&Name=Zhang")["Pic"]);
            // An unknown name still answers success.
            Assert.Equal("操作成功", Msg("GetWorkerByName&Name=Nobody"));

            // Booking status 0 is shown as pending.
            Assert.Equal("待处理", (string)Call("GetWXRepairList&Phone=13800000001").Json["ExtraData"].Single()["StatusName"]);
            Assert.Equal("R1", (string)Data("GetRepair&Mobile=13800000001").Single()["RepairOrder"]);
            Assert.Equal("R1", (string)Data("GetWXReportServiceList&Mobile=13800000001").Single()["RepairOrder"]);
            Assert.Empty(Data("GetNewWXReportServiceList&Mobile=13800000001&status=2"));
            // Marks R1 urgent and answers 1.
            Assert.Equal("1", (string)Data("UrgentOrder&order=R1"));
            Assert.True(Harness.Scalar<bool>("select IsUrgent from sms_WXRepair where RepairOrder='R1'"));

            // The report is a list of name/val pairs, turned into a dictionary for lookup.
            var report = Data("GetWorkOrderServiceReportInfo&workorderid=W1").ToDictionary(p => (string)p["name"], p => (string)p["val"]);
            Assert.Equal("维修", report["kind_name"]);
            Assert.Contains("保外维修费：¤100.00", report["Feejson"]);
            var fees = Data("GetUserFeeClear&id=W1");
            // The fee is formatted with two decimals.
            Assert.Equal("150.00", (string)fees["GetUserFee"]);
            // Fees is W1's UserFeeJson, whose second item is the 50.
            Assert.Equal("50", (string)fees["Fees"][1]["FeeNum"]);
        }

        [Fact]
        public void TrackingAnswersTheCodesOwnFailures()
        {
            Assert.Equal("客户号码不能为空", Msg("GetUserWorkOrderList&ServiceType=118"));
            Assert.Equal("工单类型不能为空", Msg("GetUserWorkOrderList&Mobile=13800000001"));
            // An unknown mobile answers the whole body checked here, with an empty ExtraData list.
            Assert.Equal("{\"data\":0,\"info\":\"ok\",\"status\":0,\"ExtraData\":[]}", Call("GetUserWorkOrderNumberInfo&Mobile=13999999999").Body);
            Assert.Equal("未输入手机号!", Msg("GetWorkOrderTypeCount"));
            Assert.Equal("ServiceNumber不可为空", Msg("GetWorkOrderProgress&NonceStr=n"));
            // A request with every field but no valid signature fails verification.
            Assert.Equal("Verification Fail!", Msg("GetWorkOrderProgress&NonceStr=n&ServiceNumber=W1"));
            Assert.Equal("师傅信息异常!", Msg("GetWorkerInfo&WorkerID=N9"));
            Assert.Equal("手机号码为空", Msg("GetRepair"));
            Assert.Equal("请绑定手机号码！", Msg("GetWXRepairList&Phone=138"));
            // An unknown work order answers an empty body.
            Assert.Equal("", Call("GetWorkOrderServiceReportInfo&workorderid=W9").Body);
        }

        [Fact]
        public void ConsumerEvaluatesTheService()
        {
            Orders();
            // W1 has no WeChat review yet.
            Assert.Equal("false", (string)Data("CheckEvaluation&workOrderId=W1")["HasWXReview"]);
            Assert.Equal("1", (string)Data("SubmitAppraiseWeiXin&WorkOrderID=W1&StarNum=5&Tap=fast&Remark=good&EvaluationCheck=1&hasConfirm=1"));
            // The tap and remark are stored joined by '|', the stars in RespondentsMobile, and W1
            // is flagged reviewed.
            Assert.Equal("fast|good", Harness.Scalar<string>("select Respondents from sms_WorkOrder where WorkOrderID='W1' and HasWXReview=1 and RespondentsMobile='5'"));
            // An unknown order cannot be evaluated.
            Assert.Equal("提交异常!", Msg("SubmitAppraiseWeiXin&WorkOrderID=W9&StarNum=5"));

            // V1 is open in state 619; V2 is in state 620.
            Harness.Exec("insert into sms_WorkReview (WorkReviewID, WorkOrderID, ReviewState, IsAppAnswer) values ('V1', 'W1', '619', 0), ('V2', 'W2', '620', 0)");
            Assert.Equal("操作成功", (string)Signed("SubmitAppraise", "WorkOrderID=W1", "Score=满意", "Remark=ok", "NonceStr=n").Json["msg"]);
            // The score text 满意 is stored as its satisfaction code 440.
            Assert.Equal("440", Harness.Scalar<string>("select Satisfaction from sms_WorkReview where WorkReviewID='V1' and Remark='ok'"));
            // A review in state 620 is refused, as is an order with no review at all.
            Assert.Equal("问卷信息异常!", (string)Signed("SubmitAppraise", "WorkOrderID=W2", "Score=1", "Remark=", "NonceStr=n").Json["msg"]);
            Assert.Equal("问卷信息异常!", (string)Signed("SubmitAppraise", "WorkOrderID=W9", "Score=1", "Remark=", "NonceStr=n").Json["msg"]);
            Harness.Exec("update sms_WorkReview set IsAppAnswer=1");
            // A review already answered cannot be answered again.
            Assert.Equal("已答题!", (string)Signed("SubmitAppraise", "WorkOrderID=W1", "Score=1", "Remark=", "NonceStr=n").Json["msg"]);
        }

        [Fact]
        public void ConsumerClaimsCoupons()
        {
            // CP3 is live and valid for two months; CP4 is flagged deleted and not offered.
            Harness.Exec("insert into sms_CashCoupon (ID, CouponName, CouponCode, CouponMoney, UseToMoney, Months, DeleteFlag) values (3, 'Ten off', 'CP3', 10, 100, 2, 0), (4, 'Gone', 'CP4', 5, 0, 1, 1)");
            // HasGet 0 means C1 has not claimed CP3.
            Assert.Equal("0", (string)Data("GetShopCouponList&Mobile=13800000001").Single()["HasGet"]);
            Assert.Equal("操作成功", Msg("UserGetCoupon&Mobile=13800000001&organizeCode=ORG1&couponId=3"));
            // A claim numbers a coupon QJ, the date as yyyyMMdd and a five-digit serial, unused as
            // State 0.
            Assert.Equal("QJ" + DateTime.Now.ToString("yyyyMMdd") + "00001", Harness.Scalar<string>("select DealCode from sms_ClientCashCouponList where CashCouponID='3' and ConsumerID='C1' and CouponCode='CP3' and State='0'"));
            Assert.Equal("1", (string)Data("GetShopCouponList&Mobile=13800000001").Single()["HasGet"]);
            // A mobile with no consumer gets one created on claiming.
            Data("UserGetCoupon&Mobile=13800000009&couponId=3");
            Assert.StartsWith("KH", Harness.Scalar<string>("select ConsumerID from sms_ClientCashCouponList where ClientMobile='13800000009'"));
            // Consumers created this way get a 34-character ID, unlike the date-based IDs of
            // login.
            Assert.Equal(34, Harness.Scalar<string>("select ConsumerID from sms_Consumer where Mobile='13800000009'").Length);

            Assert.Equal("请先登录后领取", Msg("UserGetCoupon&couponId=3"));
            // Several ids at once are refused, so no coupon is added for it.
            Assert.Equal("参数错误", Msg("UserGetCoupon&Mobile=13800000001&couponId=3,4"));
            Assert.Equal("请先登录后领取", Msg("GetShopCouponList"));
            // Only the two successful claims wrote coupons.
            Assert.Equal(2, Harness.Scalar<int>("select count(*) from sms_ClientCashCouponList"));
        }

        [Fact]
        public void ConsumerRequestsAnInvoice()
        {
            Orders();
            // Only the finished, charged W1 can be invoiced.
            Assert.Equal("W1", (string)Data("GetInVoiceWorkOrderListByMobile&Mobile=13800000001").Single()["WorkOrderID"]);
            var invoice = "SubmitWXInvoice&Mobile=13800000001&BillingWorkorderID=W1&BillingType=1&BillingHead=Li&Email=a@b.c&InvoiceMoney=150";
            // The same order cannot be invoiced twice, and once requested it leaves the
            // invoiceable list.
            Assert.Equal("已成功申请发票", Msg(invoice));
            Assert.Equal("您已预约，请勿重复预约!", Msg(invoice));
            Assert.Empty(Data("GetInVoiceWorkOrderListByMobile&Mobile=13800000001"));
            // Invoices are numbered FP, the date as yyyyMMdd and a four-digit serial.
            Assert.Equal("FP" + DateTime.Now.ToString("yyyyMMdd") + "0001", (string)Data("GetMyInvoice&Mobile=13800000001").Single()["WorkorderID"]);
        }

        [Fact]
        public void ConsumerRefersFriends()
        {
            Orders();
            // The share code is a WeChat mini program code for the home page with the mobile as
            // its scene.
            var url = (string)Data("GetShareUrlCode&Mobile=13800000001&APPID=wxapp1");
            Assert.Equal("http://127.0.0.1:8080/Upload/MicroCode/User/13800000001.png", url);
            // The WeChat stub logs each call as text, which this matches.
            Assert.Contains("getwxacodeunlimit wxapp1 pages/home/home 13800000001", Bralera.WeChat.MP.app.WXAppAPI.Calls);
            Assert.Equal("http://127.0.0.1:8080/Upload/MicroCode/User/C1.png", (string)Data("GetConsumerQRCode&ConsumerID=C1"));
            // The store code is saved on the consumer as well as returned.
            Assert.Equal("http://127.0.0.1:8080/Upload/MicroCode/User/C1.png", Harness.Scalar<string>("select StoreQrCode from sms_Consumer where ConsumerID='C1'"));
            // An unknown consumer is refused.
            Assert.Equal("门店不存在", Msg("GetConsumerQRCode&ConsumerID=C9"));

            // Records that 13900000009 referred C1's mobile.
            Harness.Exec("insert into sms_ConsumerRecommend (RecommendMobile, LogonMobile, LogonDate) values ('13900000009', '13800000001', @0)", DateTime.Now);
            var index = Data("GetRecommendIndex&Mobile=13900000009");
            // One friend referred, 6.50 in referral earnings and one order sent.
            Assert.Equal(new[] { "1", "6.50", "1" }, new[] { "RecommendNum", "RecommendPrice", "SendOrderNum" }.Select(k => (string)index[k]));
            var friend = Data("GetConsumerList&Mobile=13900000009").Single();
            // The friend's list entry shows his name, the same 6.50 and his one order.
            Assert.Equal(new[] { "Li", "6.50", "1" }, new[] { "Name", "commission", "orderCount" }.Select(k => (string)friend[k]));
            Assert.Equal("6.50", (string)Data("GetOrderList&Mobile=13900000009&status=1").Single()["commission"]);
        }

        /// <summary>
        /// A tiny 2x2 PNG, for uploads that need a real decodable image.
        /// </summary>
        private static byte[] Png()
        {
            using (var bitmap = new Bitmap(2, 2))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
