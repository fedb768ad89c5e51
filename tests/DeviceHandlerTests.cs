/*
 * Exercises DeviceHandler, the consumer- and client-facing device API, against seeded rows: device
 * listing and editing, filter life, the model catalogue, IoT activation and power control,
 * maintenance booking, extended warranty cards and WeChat binding. The constructor empties every
 * table involved and seeds one brand, one product P1 with filter F1 (180-day life), consumer KH1
 * with address 5, and device DN1 installed ten days ago with service running from three days ago
 * to five days ahead; several asserted day counts come from these dates. Requests go through Get,
 * which appends a fixed sign value, or Signed, which appends a signature computed over the pairs
 * by IntegralShopHandlerTests.Sign.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.MallApi;
using Newtonsoft.Json.Linq;
using Stubs.Iot;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>
    /// Shares the "db" collection, so these tests never run in parallel with others that clear the
    /// same database.
    /// </summary>
    [Collection("db")]
    public class DeviceHandlerTests
    {
        public DeviceHandlerTests()
        {
            // Clearing all these tables keeps single-row assertions such as Single() and exact
            // counts valid.
            Harness.Clear("sms_DeviceRecord", "sms_Consumer", "sms_ConsumerAddress", "sms_material", "sys_code", "sms_productGoods", "sms_WorkOrder",
                "sms_WorkOrderMaterials", "sms_maintainLog", "sms_ReviewLog", "sys_WXPushRecord", "sms_SecurityCard", "sms_SecurityProduct",
                "sms_SecurityContrast", "sms_ServiceStandard", "sys_organize", "sys_OrganizeAppSettings", "sys_user", "sms_DeviceIOTBoard", "sms_ZLFilesEdit", "sms_MallConsumerMap");
            // Code 206 is the brand used by every seeded material and device; E1 and E2 carry
            // parent codes 3000 and 3001, which GetUserEvaluation splits into good and bad groups.
            Harness.Exec("insert into sys_code (Code,CodeType,Text,ParentCode,Value,Seq,IsEnable) values ('206','UsedBrand','Xinlian','205',null,1,1),('207','UsedBrand','配件',null,null,2,1)," +
                "('T1','UsedType','Purifier',null,null,1,1),('E1','UserEvaluation','Fast','3000',null,1,1),('E2','UserEvaluation','Rude','3001',null,2,1),('M1','DeviceActiveMode','Lease',null,'1',1,1)");
            // P1 is the product with an org and image; F1 is a filter with LimitedTime 180 and no
            // org.
            Harness.Exec("insert into sms_material (MaterialCode,MaterialName,Model,UsedBrand,UsedType,EquipmentType,Pic,LimitedTime,OrganizeCode,IsEnable,IsMallUsed,Deleted) values " +
                "('P1','Purifier','X1','206','T1','618','/Upload/p.jpg',null,'ORG',1,1,0),('F1','PP filter','F-1','206',null,'619',null,180,null,1,0,0)");
            // This row makes F1 the filter fitted to product P1, which filter listings and
            // activation read.
            Harness.Exec("insert into sms_productGoods (BillNo,GoodNo,Num,Seq,deleted) values ('P1','F1',1,1,0)");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Name,Mobile,Deleted) values ('KH1','Li','13800000001',0)");
            Harness.Exec("insert into sms_ConsumerAddress (ID,ConsumerID,DetailAddress) values (5,'KH1','1 Lake Rd')");
            // InstallDate is ten days ago, ServiceBeginTime three days ago and ServiceEndTime five
            // days ahead.
            Harness.Exec("insert into sms_DeviceRecord (DeviceNo,ConsumerID,ConsumerAddressId,ProductCode,Brand,Category,Model,DeviceStatus,InstallDate,NetDeviceID,SerialNum,DevicePositionCode,Organize,ServiceBeginTime,ServiceEndTime,CreateDate) " +
                "values ('DN1','KH1',5,'P1','206','T1','X1',0,@0,'IOT1','SN1','POS1','ORG',@1,@2,@0)", DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-3), DateTime.Today.AddDays(5));
        }

        /// <summary>
        /// The fixed sign "s" is not a valid signature, so endpoints that verify the signature
        /// reject calls made with this helper.
        /// </summary>
        private static JObject Get(string query) => Harness.Get(new DeviceHandler(), query + "&sign=s").Json;

        /// <summary>
        /// The same pairs, in the same order, form both the query string and the signature input,
        /// so empty values such as "PageSize=" are signed too.
        /// </summary>
        private static JObject Signed(string api, params string[] pairs) =>
            Harness.Get(new DeviceHandler(), "api=" + api + "&" + string.Join("&", pairs) + "&sign=" + IntegralShopHandlerTests.Sign(pairs)).Json;

        [Fact]
        public void ConsumerListsAndManagesHisDevices()
        {
            var mine = Get("api=GetMyDeviceList&Mobile=13800000001")["data"].Single();
            // The stored '/Upload/p.jpg' comes back as an absolute image URL.
            Assert.Equal("http://127.0.0.1:8080/image/p.jpg", (string)mine["Pic"]);
            Assert.Equal("Xinlian", (string)Signed("GetDeviceList", "Mobile=13800000001", "NonceStr=1")["data"][0]["BrandName"]);
            Assert.Equal("DN1", (string)Get("api=MyDevicesByAddress&mobile=13800000001")["data"][0]["Devices"][0]["DeviceNo"]);
            Assert.Equal("Li", (string)Get("api=GetDeviceDetail&DeviceNo=DN1&Mobile=13800000001")["data"]["ConsumerName"]);
            // 170 remaining days equals F1's 180-day life minus the 10 days since installation.
            Assert.Equal("170", (string)Get("api=GetDviceAndFilterDetail&DeviceNo=DN1")["data"]["Items"][0]["RemainDays"]);
            Assert.Equal("F1", (string)Signed("GetDeviceFilterList", "DeviceNo=DN1", "NonceStr=1")["data"][0]["MaterialCode"]);
            Assert.Equal("Li", (string)Signed("GetConsumerName", "Mobile=13800000001", "NonceStr=1")["data"]);
            Assert.Equal("IOT1", (string)Get("api=GetDeviceIdByDeviceNo&deviceNo=DN1")["data"]);
            Assert.Equal("DN1", (string)Get("api=GetDeviceByBarCode&barCode=POS1")["data"]["DeviceNo"]);
            Assert.Equal("1", (string)Get("api=UpdateDeviceNickName&DeviceNo=DN1&DeviceNickName=Kitchen")["data"]);
            Assert.Equal("1", (string)Get("api=UpdateDeviceDetail&deviceid=IOT1&days=10")["data"]);
            // UpdateDeviceDetail with days=10 moves ServiceEndTime from today+5 to today+15.
            Assert.Equal(DateTime.Today.AddDays(15), Harness.Scalar<DateTime>("select ServiceEndTime from sms_DeviceRecord where DeviceNickName='Kitchen'"));
            // Del verifies the signature, so the unsigned call is refused and only the Signed call
            // deletes, after which MyDevices is empty.
            Assert.Equal("Verification Fail!", (string)Get("api=Del&table=sms_DeviceRecord&col=DeviceNo&id=DN1")["msg"]);
            Assert.Equal("1", (string)Signed("Del", "table=sms_DeviceRecord", "col=DeviceNo", "id=DN1")["data"]);
            Assert.Empty(Get("api=MyDevices&mobile=13800000001")["data"]);
        }

        [Fact]
        public void FilterLifeRunsFromItsLastReplacement()
        {
            // A work order finished 100 days ago that replaced F1 on DN1.
            Harness.Exec("insert into sms_WorkOrder (WorkOrderID,DeviceNo,FinishDate) values ('W1','DN1',@0)", DateTime.Today.AddDays(-100));
            Harness.Exec("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Num) values ('W1','F1',1)");
            var filter = Get("api=GetFilterInfoByCode&MaterialCode=F1&DeviceNo=DN1")["data"];
            // Life is counted from that replacement rather than from installation: 180 − 100 = 80.
            Assert.Equal("80", (string)filter["RemainDays"]);
            // Without DeviceNo the lookup fails with a validation message, and GetDeviceFilterList
            // likewise requires DeviceNo.
            Assert.Equal("档案编码不能为空", (string)Get("api=GetFilterInfoByCode&MaterialCode=F1")["msg"]);
            Assert.Equal("DeviceNo不可为空", (string)Signed("GetDeviceFilterList", "NonceStr=1")["msg"]);
        }

        [Fact]
        public void ClientBrowsesTheModelCatalogue()
        {
            // APP1 maps to organisation ORG, which owns P1; endpoints taking appid or APPID
            // resolve the organisation through this row.
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo,Organize) values ('APP1','ORG')");
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,IsServicePoint,ManageBrandName,PointAddress) values ('ORG','Point A',1,'Xinlian','Hangzhou Lake Rd')");
            Assert.Equal("206", (string)Get("api=GetBrandList")["data"].Single()["value"]);
            Assert.Equal("T1", (string)Signed("GetDeviceType", "PageSize=", "PageNum=", "BrandID=206", "NonceStr=1")["data"].Single()["UsedTypeCode"]);
            Assert.Equal("X1", (string)Signed("GetDeviceModelByType", "BrandID=206", "NonceStr=1")["data"][0]["modelList"][0]["model"]);
            Assert.Equal("P1", (string)Signed("GetDeviceModel", "UsedType=T1", "PageSize=", "PageNum=", "BrandID=206", "NonceStr=1")["data"].Single()["code"]);
            Assert.True((bool)Signed("CheckDeviceModel", "SKU=X1", "BrandID=206", "NonceStr=1")["data"]);
            Assert.False((bool)Signed("CheckDeviceModel", "SKU=X9", "BrandID=206", "NonceStr=1")["data"]);
            Assert.Equal("P1", (string)Get("api=GetAllDeviceModel&appid=APP1")["data"].Single()["value"]);
            // A partial Model "X" matches X1, and Name is MaterialName and Model joined:
            // "Purifier" + "X1".
            Assert.Equal("PurifierX1", (string)Get("api=GetDeviceModelByModel&Model=X")["data"].Single()["Name"]);
            Assert.Equal("X1", (string)Get("api=test")["data"].Single()["text"][0]["model"]);
            Assert.Equal("Purifier", (string)Get("api=GetBrandCategory&APPID=APP1")["data"].Single()["children"].Single()["text"]);
            Assert.Equal("T1", (string)Get("api=GetBrandOrCategory&Type=UsedType&Brand=206")["data"].Single()["value"]);
            Assert.Equal("Xinlian", (string)Get("api=GetBrandCategoryBySerialNum&serialNum=SN1")["data"]["BrandName"]);
            // Matches ORG because its ManageBrandName equals the brand and its PointAddress
            // contains "Hangzhou".
            Assert.Equal("ORG", (string)Get("api=GetListByBrandAndLocation&brand=Xinlian&location=Hangzhou")["data"].Single()["OrganizeCode"]);
            Assert.Equal("206", (string)Get("api=GetMUIBrandList")["data"].Single()["value"]);
        }

        [Fact]
        public void ConsumerActivatesAndControlsAnIotPurifier()
        {
            // Devices must be present in IotCloud.Devices; later assertions read FilterLives and
            // CommId from these entries to see what activation wrote to them.
            IotCloud.Devices["IOT9"] = new IotCloud.Device();
            Harness.Exec("insert into sms_DeviceIOTBoard (DeviceID,ActivateStatus) values ('IOT9','0')");
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeName,OrganizeID) values ('ORG','Point A',7),('SUB','Point B',8)");
            // SUB becomes a child of ORG, so GetServicePoint for APP1 returns both OrganizeIDs 7
            // and 8.
            Harness.Exec("update sys_organize set ParentCode='ORG' where OrganizeCode='SUB'");
            Harness.Exec("insert into sys_OrganizeAppSettings (MerchantNo,Organize) values ('APP1','ORG')");
            // IOT9's board row has ActivateStatus '0', for which NetIsActive answers "1".
            Assert.Equal("1", (string)Get("api=NetIsActive&DeviceID=IOT9")["data"]);
            Assert.Equal(new[] { "7", "8" }, Get("api=GetServicePoint&appid=APP1")["data"].Select(o => (string)o["OrganizeID"]));
            Assert.Equal("1", (string)Get("api=GetActiveMode")["data"].Single()["value"]);
            // The consumer phone is new, so activation creates consumer Zhao and an address whose
            // detail is Province, City, Town and detail joined: "ZJHZXH2 Hill Rd".
            var active = Get("api=NetActiveDevice&DeviceID=IOT9&DeviceNickName=Home&DeviceModel=P1&BillingMode=1&DistributorID=7&ConsumerName=Zhao&ConsumerTel=13900000009" +
                "&Province=ZJ&ProvinceCode=33&City=HZ&CityCode=3301&Town=XH&TownCode=330106&ConsumerDetailAddress=2 Hill Rd");
            Assert.Equal("激活成功", (string)active["msg"]);
            Assert.Equal("1", (string)active["data"]["ActivateStatus"]);
            // P1's fitted filter F1 has a 180-day life, and activation writes that value to the
            // device.
            Assert.Equal("180", IotCloud.Devices["IOT9"].FilterLives);
            Assert.Equal("Zhao", Harness.Scalar<string>("select K.Name from sms_DeviceRecord A join sms_Consumer K on K.ConsumerID=A.ConsumerID join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId where A.NetDeviceID='IOT9' and C.DetailAddress='ZJHZXH2 Hill Rd'"));
            IotCloud.Devices["IOT7"] = new IotCloud.Device();
            Harness.Exec("insert into sms_DeviceIOTBoard (DeviceID,ActivateStatus) values ('IOT7','0')");
            // The phone belongs to KH1, so the new device's address is attached to the existing
            // consumer KH1.
            Get("api=NetActiveDevice&DeviceID=IOT7&DeviceModel=P1&BillingMode=1&DistributorID=7&ConsumerTel=13800000001&Province=ZJ&City=HZ&Town=XH&ConsumerDetailAddress=2 Hill Rd");
            Assert.Equal("KH1", Harness.Scalar<string>("select C.ConsumerID from sms_DeviceRecord A join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId where A.NetDeviceID='IOT7'"));
            // Mode 0 turns the device off; afterwards the base info reports it off and NetIsActive
            // answers "0".
            Assert.Equal("0", (string)Get("api=SetDevicePower&DeviceID=IOT9&Mode=0")["data"]);
            Assert.Equal("关", (string)Get("api=GetForeignDeviceBaseInfo&NetDeviceID=IOT9")["data"]["dStatus"]);
            Assert.Equal("0", (string)Get("api=NetIsActive&DeviceID=IOT9")["data"]);
            var days = Harness.Get(new DeviceHandler(), "api=SynchronizeDevice&DeviceID=IOT1&sign=s").Json;
            // Device IOT1 (DN1): 5 days left to ServiceEndTime and 3 days used since
            // ServiceBeginTime.
            Assert.Equal(new[] { 5, 3 }, new[] { (int)days["leftday"], (int)days["usedday"] });
            Harness.Exec("insert into sms_ZLFilesEdit (MaterialCode,FileName) values ('P1','Guide')");
            // The position code POS1 resolves to product P1's material and its guide file; the
            // code F1 resolves directly to a material with no picture.
            Assert.Equal("Guide", (string)Get("api=GetMaterialInfoAndVideo&position=POS1")["data"]["MaterialVideo"].Single()["FileName"]);
            Assert.Null((string)Get("api=GetMaterialInfoAndVideo&position=F1")["data"]["MaterialInfo"]["Pic"]);
            Assert.Equal("F1", (string)Get("api=GetDeviceAndFilterDetail&PositionCode=POS1")["data"]["Items"].Single()["MaterialCode"]);
        }

        [Fact]
        public void ActivationRefusesWhatTheCloudOrTheDataRefuse()
        {
            IotCloud.Devices["IOT8"] = new IotCloud.Device();
            // An unknown DeviceID is refused with a device-mismatch message, and a device not yet
            // activated cannot be powered on.
            Assert.Equal("设备信息不匹配", (string)Get("api=NetIsActive&DeviceID=NOPE")["msg"]);
            Assert.Equal("设备未激活", (string)Get("api=SetDevicePower&DeviceID=IOT8&Mode=1")["msg"]);
            // DistributorID 99 matches no organisation, so activation is refused before the model
            // is checked.
            Assert.Equal("经销商ID有误，请联系相关人员进行确认", (string)Get("api=NetActiveDevice&DeviceID=IOT8&DistributorID=99&ConsumerTel=1&DeviceModel=P1")["msg"]);
            Harness.Exec("insert into sys_organize (OrganizeCode,OrganizeID) values ('ORG',7)");
            // F1 has no fitted filter rows, so activation of it is refused, and CommId staying
            // null shows nothing was written to the device.
            Assert.StartsWith("亲,设备未设置滤芯", (string)Get("api=NetActiveDevice&DeviceID=IOT8&DistributorID=7&ConsumerTel=1&DeviceModel=F1")["msg"]);
            Assert.Null(IotCloud.Devices["IOT8"].CommId);
            // Moblie is spelled as the endpoint reads it; an unknown user code is refused.
            Assert.Equal("账号不存在，请联系管理员!", (string)Get("api=MyDeviceListByNet&Moblie=nobody")["msg"]);
            Harness.Exec("insert into sys_user (UserCode,OrganizeCode,IsEnable) values ('u1','ORG',1)");
            // User u1 of ORG sees IOT1 with NetStatus 1 and no devices with NetStatus 2.
            Assert.Equal("IOT1", (string)Get("api=MyDeviceListByNet&Moblie=u1&NetStatus=1")["data"]["dataList"].Single()["NetDeviceID"]);
            Assert.Empty(Get("api=MyDeviceListByNet&Moblie=u1&NetStatus=2")["data"]["dataList"]);
        }

        [Fact]
        public void ConsumerBooksMaintenanceAndLeavesFeedback()
        {
            // Maintenance entry 3 starts in review status 621; a successful booking moves it to
            // 620.
            Harness.Exec("insert into sms_maintainLog (ID,DeviceNo,ReviewStatus) values (3,'DN1','621')");
            Harness.Exec("insert into sys_WXPushRecord (RequestId,DeviceNo) values ('R1','DN1')");
            Assert.Equal("621", (string)Signed("GetMaintainLog", "ClientID=c", "ProID=DN1", "NonceStr=1")["data"].Single()["ReviewStatus"]);
            // The returned requestId is the ReviewLogId of the booking record, which stores the
            // order number and the chosen date as WakeUpDate.
            var id = (string)Get("api=SubmitMaintainReservation&maintainId=3&workerId=W9&date=2030-01-02&textarea=Morning&orderNumber=O1")["data"]["requestId"];
            Assert.Equal("O1", Harness.Scalar<string>("select OrderNumber from sms_ReviewLog where ReviewLogId=@0 and WakeUpDate='2030-01-02'", id));
            Assert.Equal("620", Harness.Scalar<string>("select ReviewStatus from sms_maintainLog where ID=3"));
            // Maintenance ID 4 does not exist, so booking fails.
            Assert.Equal("操作失败", (string)Get("api=SubmitMaintainReservation&maintainId=4&date=2030-01-02")["msg"]);
            Get("api=ResponseRecord&requestId=R1");
            // ResponseRecord sets IsResponse on the matching push record.
            Assert.Equal(1, Harness.Scalar<int>("select IsResponse from sys_WXPushRecord where RequestId='R1'"));
            var reviews = Get("api=GetUserEvaluation")["data"];
            // "goood" is read under the key the endpoint returns; E1 (parent 3000) lands there and
            // E2 (parent 3001) under "bad".
            Assert.Equal(new[] { "Fast", "Rude" }, new[] { (string)reviews["goood"].Single()["text"], (string)reviews["bad"].Single()["text"] });
        }

        [Fact]
        public void ConsumerActivatesAnExtendedWarranty()
        {
            // ExtendYearName holds 730 days and SellPrice 99; the product is formatted as "2年" and
            // "￥99.00元".
            Harness.Exec("insert into sms_SecurityProduct (Number,Name,ExtendYearName,SellPrice,UsedBrand,IsEnable) values ('SP1','Two years',730,99,'206',1)");
            // Model holds a comma-separated list, and X1 matches within it.
            Harness.Exec("insert into sms_SecurityContrast (ProductID,Model) values ('SP1','X1,X2')");
            Harness.Exec("insert into sms_SecurityCard (CardNumber,ProductID) values ('C1','SP1'),('C2','SP1')");
            Harness.Exec("insert into sms_ServiceStandard (Brand,Type,Code,CodeName,CodeParent,CodeParentName,Title,StartDate,EndDate) values " +
                "('206','1','S1','Install','S','Service','Free install',null,null),('206','2',null,null,null,null,'Policy 2020','2020-01-01','2021-01-01')");
            var product = Get("api=GetSecurityProduct&Brand=206&Model=X1")["data"].Single();
            Assert.Equal(new[] { "2年", "￥99.00元" }, new[] { (string)product["ExtendYearName"], (string)product["SellPrice"] });
            // The card's end date starts with the year of today plus 730 days.
            Assert.Equal(DateTime.Today.AddDays(730).Year + "年", ((string)Get("api=GetSecurityCardInfo&CardNumber=C1&DeviceNo=DN1&ConsumerID=KH1")["data"]["EndTime"]).Substring(0, 5));
            Assert.StartsWith("激活成功", (string)Get("api=ActiveSecurityCard&CardNumber=C1&DeviceNo=DN1")["data"]);
            // Activation sets the device's LastSecurityTime to today plus 730 days; a second
            // activation of C1 is refused.
            Assert.Equal(DateTime.Today.AddDays(730), Harness.Scalar<DateTime>("select LastSecurityTime from sms_DeviceRecord").Date);
            Assert.Equal("该卡号已激活!", (string)Get("api=ActiveSecurityCard&CardNumber=C1&DeviceNo=DN1")["data"]);
            // Card info without ConsumerID fails validation.
            Assert.Equal("客户编码不能为空!", (string)Get("api=GetSecurityCardInfo&CardNumber=C2&DeviceNo=DN1")["msg"]);
            Assert.Equal("1", (string)Get("api=GetMySecurityDeviceListNew&Mobile=13800000001")["data"].Single()["SecurityStatus"]);
            Assert.Single(Get("api=GetMySecurityDeviceList&Mobile=13800000001")["data"]);
            Assert.Equal("Free install", (string)Get("api=GetServiceStandard&Brand=206")["data"].Single()["Children"].Single()["Standards"].Single()["Title"]);
            // A purchase on 2020-06-01 falls within the policy's 2020-01-01 to 2021-01-01 range,
            // while 2022-06-01 falls outside it and yields no policy.
            Assert.Equal("Policy 2020", (string)Get("api=GetWarrantyPolicy&BuyDate=2020-06-01")["data"].Single()["Title"]);
            Assert.Empty(Get("api=GetWarrantyPolicy&BuyDate=2022-06-01")["data"]);
        }

        [Fact]
        public void ConsumerBindsAndUnbindsWeChat()
        {
            // The first bind returns "1", repeating it without unionid returns "0", and a new
            // mobile returns "1" and creates consumer Wu under openid o1.
            Assert.Equal("1", (string)Get("api=UpdateConsumerWeiXin&mobile=13800000001&openid=o1&name=Li&unionid=u1")["data"]);
            Assert.Equal("0", (string)Get("api=UpdateConsumerWeiXin&mobile=13800000001&openid=o1&name=Li")["data"]);
            Assert.Equal("1", (string)Get("api=UpdateConsumerWeiXin&mobile=13800000002&openid=o1&name=Wu")["data"]);
            Assert.Equal("Wu", Harness.Scalar<string>("select Name from sms_Consumer where Mobile='13800000002' and OpenID='o1'"));
            Harness.Exec("update sms_Consumer set OpenID='o2'");
            Harness.Exec("insert into sms_Consumer (ConsumerID,Mobile,OpenID,Deleted) values ('K3','3','o2',0),('K4','4','o2',0),('K5','5','o2',0)");
            // With five consumers already on openid o2, binding another mobile returns "-1".
            Assert.Equal("-1", (string)Get("api=UpdateConsumerWeiXin&mobile=13800000009&openid=o2&name=X")["data"]);
            // Unbinding KH1 returns "1" and clears its OpenID to null.
            Assert.Equal("1", (string)Get("api=RemoveConsumerWeiXin&mobile=13800000001&openid=o2")["data"]);
            Assert.Null(Harness.Scalar<string>("select OpenID from sms_Consumer where ConsumerID='KH1'"));
        }
    }
}
