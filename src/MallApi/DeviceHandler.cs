/*
 * Handles GET calls for device features: the apiKey picks an action method, and each action reads
 * its inputs from the request and writes a JSON success or failure response through APIUtility.
 * GetServicePoint returns the service-point organizations for an app id. SetDevicePower sends a
 * power-mode command and relays the remote result. NetActiveDevice checks the distributor and
 * model, sends an init command with the model's filter lifetimes and, on a 200 reply carrying a
 * commId, marks the IoT board active. It then finds or creates the consumer and address by phone,
 * and updates or inserts the matching device record.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;
using System;
using System.Web;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class DeviceHandler : MallBaseHandler
    {
        /// <summary>
        /// Action names are compared with an ordinal, case-sensitive string switch, so the key must
        /// match a case label exactly. Some actions are passed the sign value and others get only
        /// the context, so the sign check is up to each action.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "GetDeviceList":
                    GetDeviceList(context, sign);
                    break;

                case "GetMaintainLog":
                    GetMaintainLog(context, sign);
                    break;

                case "GetBrandList":
                    GetBrandList(context, sign);
                    break;

                case "CheckDeviceModel":
                    CheckDeviceModel(context, sign);
                    break;

                case "GetDeviceModel":
                    GetDeviceModel(context, sign);
                    break;

                case "GetDeviceModelByModel":
                    GetDeviceModelByModel(context, sign);
                    break;

                case "GetDeviceType":
                    GetDeviceType(context, sign);
                    break;

                case "GetDeviceDetail":
                    GetDeviceDetail(context, sign);
                    break;

                case "UpdateDeviceDetail":
                    UpdateDeviceDetail(context, sign);
                    break;
                // This key and "GetDeviceAndFilterDetail" further down are distinct keys that call
                // distinct methods, so callers must send the exact spelling of the one they want.
                case "GetDviceAndFilterDetail":
                    GetDviceAndFilterDetail(context, sign);
                    break;

                case "GetMyDeviceList":
                    GetMyDeviceList(context);
                    break;

                case "GetDeviceModelByType":
                    GetDeviceModelByType(context, sign);
                    break;

                case "GetDeviceFilterList":
                    GetDeviceFilterList(context, sign);
                    break;

                case "GetConsumerName":
                    GetConsumerName(context, sign);
                    break;

                case "SubmitMaintainReservation":
                    SubmitMaintainReservation(context, sign);
                    break;

                case "GetUserEvaluation":
                    GetUserEvaluation(context);
                    break;

                case "MyDevices":
                    MyDevices(context);
                    break;

                case "MyDevicesByAddress":
                    MyDevicesByAddress(context);
                    break;

                case "Del":
                    Del(context, sign);
                    break;

                case "ResponseRecord":
                    ResponseRecord(context);
                    break;

                case "test":
                    test(context, sign);
                    break;

                case "GetDeviceByDeviceId":
                    GetDeviceByDeviceId(context);
                    break;

                case "GetDeviceIdByDeviceNo":
                    GetDeviceIdByDeviceNo(context);
                    break;

                case "GetDeviceByBarCode":
                    GetDeviceByBarCode(context);
                    break;

                case "GetBrandCategory":
                    GetBrandCategory(context);
                    break;

                case "GetBrandOrCategory":
                    GetBrandOrCategory(context);
                    break;

                case "GetBrandCategoryBySerialNum":
                    GetBrandCategoryBySerialNum(context);
                    break;

                case "GetMUIBrandList":
                    GetMUIBrandList(context);
                    break;

                case "GetListByBrandAndLocation":
                    GetListByBrandAndLocation(context);
                    break;

                case "GetMySecurityDeviceList":
                    GetMySecurityDeviceList(context);
                    break;

                case "GetMySecurityDeviceListNew":
                    GetMySecurityDeviceListNew(context);
                    break;

                case "ActiveSecurityCard":
                    ActiveSecurityCard(context);
                    break;

                case "GetSecurityCardInfo":
                    GetSecurityCardInfo(context);
                    break;

                case "UpdateConsumerWeiXin":
                    UpdateConsumerWeiXin(context, sign);
                    break;

                case "RemoveConsumerWeiXin":
                    RemoveConsumerWeiXin(context, sign);
                    break;

                case "GetFilterInfoByCode":
                    GetFilterInfoByCode(context, sign);
                    break;

                case "GetForeignDeviceBaseInfo":
                    GetForeignDeviceBaseInfo(context, sign);
                    break;

                case "UpdateDeviceNickName":
                    UpdateDeviceNickName(context, sign);
                    break;

                case "GetServiceStandard":
                    GetServiceStandard(context, sign);
                    break;

                case "GetWarrantyPolicy":
                    GetWarrantyPolicy(context, sign);
                    break;

                case "GetSecurityProduct":
                    GetSecurityProduct(context, sign);
                    break;

                case "MyDeviceListByNet":
                    MyDeviceListByNet(context);
                    break;

                case "SynchronizeDevice":
                    SynchronizeDevice(context);
                    break;

                case "NetIsActive":
                    NetIsActive(context);
                    break;

                case "NetActiveDevice":
                    NetActiveDevice(context);
                    break;

                case "GetAllDeviceModel":
                    GetAllDeviceModel(context, sign);
                    break;

                case "GetActiveMode":
                    GetActiveMode(context, sign);
                    break;

                case "GetServicePoint":
                    GetServicePoint(context);
                    break;

                case "SetDevicePower":
                    SetDevicePower(context);
                    break;

                case "GetDeviceAndFilterDetail":
                    GetDeviceAndFilterDetail(context, sign);
                    break;
                case "GetMaterialInfoAndVideo":
                    GetMaterialInfoAndVideo(context, sign);
                    break;
                default:
                    // Any key without a case, including a listed key in different letter case,
                    // gets a failure with code "0" and HTTP 501.
                    APIUtility.AjaxFail("0", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        /// <summary>
        /// 创建互联网预约地址[激活设备加入服务网点下]
        /// </summary>
        /// <param name="context"></param>
        public void GetServicePoint(HttpContext context)
        {
            var request = context.Request;
            // The appid value is passed to the organize service as read, so it is null when the
            // parameter is absent.
            string appid = request["appid"];
            var sysOrganizeService = new sys_organizeService();
            var list = sysOrganizeService.GetOrganizeForTreeGridForNetAactive(appid);
            // The organize list is serialized with JsonAllStringConvert and sent as the data of
            // the success response.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        /// <summary>
        /// 设置设备
        /// </summary>
        /// <param name="context"></param>
        public void SetDevicePower(HttpContext context)
        {
            var request = context.Request;
            // A missing Mode becomes an empty string, so the command and the echoed reply carry ""
            // rather than null.
            string mode = request["Mode"] ?? "";
            string id = request["DeviceID"];
            string method = "App.Device_DeviceCmd.SetPower";
            // The service returns an object indexed by "ret" and "msg", with null meaning no
            // usable reply; both cases are handled below before success is reported.
            var result = new sms_DeviceRecordService().SetDevicePower(method, id, mode);
            if (result == null)
            {
                APIUtility.AjaxFail("0", "命令设置错误,请联系管理员", System.Net.HttpStatusCode.Gone, context);
                return;
            }
            // "ret" is compared as text, so only the exact value "200" counts as success. For
            // example, a reply with ret 500 and msg "offline" ends as a failure whose message is
            // "offline", sent with HTTP 410.
            if (result["ret"].ToString() != "200")
            {
                APIUtility.AjaxFail("0", result["msg"].ToString(), System.Net.HttpStatusCode.Gone, context);
                return;
            }
            // On success the requested mode is sent back as the response data, so the caller can
            // confirm which mode was set.
            APIUtility.AjaxSuccessMsg(mode, "设置成功", context);
        }
        /// <summary>
        /// 互联网激活IOT设备
        /// </summary>
        /// <param name="context"></param>
        public void NetActiveDevice(HttpContext context)
        {
            var request = context.Request;

            string iotID = request["DeviceID"];//设备编号
            string deviceNickName = request["DeviceNickName"];
            string model = request["DeviceModel"];//型号编号

            string billingMode = request["BillingMode"];//计费方式
            string distributorID = request["DistributorID"];//服务网点
            string consumerName = request["ConsumerName"];
            string consumerTel = request["ConsumerTel"];
            string province = request["Province"];
            string provinceCode = request["ProvinceCode"];
            string city = request["City"];
            string cityCode = request["CityCode"];
            string town = request["Town"];
            string townCode = request["TownCode"];
            string address = request["ConsumerDetailAddress"];
            if (string.IsNullOrEmpty(iotID) && string.IsNullOrEmpty(distributorID))
            {
                APIUtility.AjaxFail("0", "设备物联编码不能为空", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(consumerTel) || string.IsNullOrEmpty(consumerTel))
            {
                APIUtility.AjaxFail("0", "客户信息或经销商信息有误", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The material is looked up by the DeviceModel code; its code, brand, type and model
            // later fill a newly created device record.
            var m = new sms_materialService().GetModel(ParamQuery.Instance().Select("*")
               .From("sms_material")
               .AndWhere("MaterialCode", model));
            // DistributorID arrives as an OrganizeID and is replaced by that organization's
            // OrganizeCode. That code is what gets written to NetPoint, the new consumer's
            // Organize and the device record's Organize.
            var organize = new sys_organizeService().GetModel(ParamQuery.Instance().AndWhere("OrganizeID", distributorID));
            if (organize != null && !string.IsNullOrEmpty(organize.OrganizeCode))
            {
                distributorID = organize.OrganizeCode;
            }
            else
            {
                APIUtility.AjaxFail("0", "经销商ID有误，请联系相关人员进行确认", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The model check comes after the distributor check, so when both are bad the caller
            // sees only the distributor error.
            if (m == null || string.IsNullOrEmpty(m.MaterialCode))
            {
                APIUtility.AjaxFail("0", "该型号信息有误", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            // Each filter in the model's BOM adds its LimitedTime plus a comma. Filters with
            // lifetimes 180 and 365 give "180,365,", which is trimmed to "180,365" below. An empty
            // BOM leaves the string empty and the request fails.
            var lstBom = new sms_materialService().GetProductFilterBomList(m.MaterialCode);
            string properties = "";
            foreach (var item in lstBom)
            {
                string limitedTime = item.LimitedTime + ",";
                properties += limitedTime;
            }
            if (string.IsNullOrEmpty(properties))
            {
                APIUtility.AjaxFail("0", "亲,设备未设置滤芯或配置的滤芯寿命有误,联系管理员进行设置", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            string method = "App.Device_DeviceCmd.InitDeviceYousa";
            // The trimmed lifetime list is passed twice, as two separate arguments of the init
            // command, together with the IoT id and billing mode.
            var result = new sms_DeviceRecordService().GetActiveDevice(method, iotID, billingMode, properties.TrimEnd(','), properties.TrimEnd(','));
            if (result == null)
            {
                APIUtility.AjaxFail("0", "设备信息不匹配", System.Net.HttpStatusCode.Gone, context);
                return;
            }
            // Same convention as SetDevicePower: any "ret" other than "200" is a failure that
            // relays the remote "msg" with HTTP 410.
            if (result["ret"].ToString() != "200")
            {
                APIUtility.AjaxFail("0", result["msg"].ToString(), System.Net.HttpStatusCode.Gone, context);
                return;
            }
            else
            {
                // The "data" field is read as text, parsed into a JObject and accessed
                // dynamically. When it has no commId, the method ends here without writing a
                // success or failure response and without changing any rows.
                dynamic data = JsonConvert.DeserializeObject<JObject>(result["data"].ToString());
                if (data.commId != null)
                {
                    // Marks the board row active: DeviceStatus "00", ActivateStatus "1", the
                    // current time, the nickname, the billing mode and the distributor's organize
                    // code in NetPoint.
                    new sms_DeviceIOTBoardService().Update(ParamUpdate.Instance()
                        .Column("DeviceStatus", "00")
                        .Column("ActivateStatus", "1")
                        .Column("ActivateDate", DateTime.Now)
                        .Column("DeviceNickName", deviceNickName)
                        .Column("DeviceMode", billingMode)
                        .Column("NetPoint", distributorID)
                        .AndWhere("DeviceID", iotID));
                    // One of the two branches below fills these, and the device record update or
                    // insert then uses them.
                    string consumerID = "";
                    int addressId = 0;
                    //根据客户手机号互联网激活触发创建客户逻辑
                    var consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("ConsumerID")
                        .From("sms_Consumer")
                        .AndWhere("", string.Format("(Mobile = '{0}' or Tel = '{0}' or Phone = '{0}')", Convert.ToString(consumerTel).Trim().Replace("'", "''")), Cp.SQL));
               
                    // The lookup above matches the phone against Mobile, Tel and Phone in one raw
                    // SQL condition, after trimming it and doubling any single quotes. Only a
                    // match with a non-empty ConsumerID counts as an existing consumer.
                    if (consumer != null && !string.IsNullOrEmpty(consumer.ConsumerID))
                    {
                        consumerID = consumer.ConsumerID;
                        // An existing address is reused only when its DetailAddress equals the
                        // exact concatenation of province, city, town and detail text; for example
                        // "A", "B", "C" and "D" must match "ABCD".
                        var consumerAddress = new sms_ConsumerAddressService().GetModel(ParamQuery.Instance().Select("ConsumerID,ID")
                            .From("sms_ConsumerAddress")
                            .AndWhere("ConsumerID", consumer.ConsumerID)
                            .AndWhere("DetailAddress", province + city + town + address));
                        if (consumerAddress != null && !string.IsNullOrEmpty(consumerAddress.ConsumerID))
                        {
                            addressId = consumerAddress.ID;
                        }
                        else
                        {
                            var newAddress = new sms_ConsumerAddress();
                            newAddress.ConsumerID = consumer.ConsumerID;
                            newAddress.ProvinceName = province;
                            newAddress.Province = provinceCode;
                            newAddress.City = cityCode;
                            newAddress.CityName = city;
                            newAddress.TownName = town;
                            newAddress.Town = townCode;
                            newAddress.DetailAddress = province + city + town + address;
                            newAddress.Address = address;
                            newAddress.Deleted = 0;
                            // InsertInfo returns the new address id, which is stored as the
                            // device's ConsumerAddressId.
                            addressId = new sms_ConsumerService().InsertInfo(null, newAddress);
                        }
                    }
                    else
                    {
                        // The new ConsumerID comes from StoreKeyWithType, called with prefix "KH",
                        // pattern "yymmdd" and length 5 against sms_Consumer.ConsumerID.
                        consumerID = new sms_ConsumerService().StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                        // The phone is stored in Mobile, so the phone lookup above finds this
                        // consumer on the next activation and no duplicate is created.
                        new sms_ConsumerService().Insert(ParamInsert.Instance()
                                         .Column("ConsumerID", consumerID)
                                         .Column("Name", consumerName)
                                         .Column("Organize", distributorID)
                                         .Column("Mobile", consumerTel)
                                         .Column("Deleted", "0"));
                        var newAddress = new sms_ConsumerAddress();
                        newAddress.ConsumerID = consumerID;
                        newAddress.ProvinceName = province;
                        newAddress.Province = provinceCode;
                        newAddress.City = cityCode;
                        newAddress.CityName = city;
                        newAddress.TownName = town;
                        newAddress.Town = townCode;
                        newAddress.DetailAddress = province + city + town + address;
                        newAddress.Address = address;
                        newAddress.Deleted = 0;
                        // The new consumer gets its first address built from the same fields as
                        // the branch above, and its id is kept for the device record.
                        addressId = new sms_ConsumerService().InsertInfo(null, newAddress);
                    }
                    // A device record counts as existing only when one is found for this
                    // NetDeviceID and its DeviceNo is non-empty; otherwise a new record is
                    // inserted.
                    var isExistDevice = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().Select("*")
                           .AndWhere("NetDeviceID", iotID));
                    if (isExistDevice != null && !string.IsNullOrEmpty(isExistDevice.DeviceNo))
                    {
                        // Rebinds the existing record to the current consumer, address, nickname,
                        // billing mode and organize code. Product, brand and model fields keep
                        // their stored values.
                        new sms_DeviceRecordService().Update(ParamUpdate.Instance().Column("ConsumerAddressId", addressId)
                           .Column("ConsumerID", consumerID)
                           .Column("DeviceNickName", deviceNickName)
                           .Column("BillingMode", billingMode)
                           .Column("Organize", distributorID)
                           .AndWhere("NetDeviceID", iotID));
                    }
                    else
                    {
                        var device = new sms_DeviceRecord();
                        // The DeviceNo key is generated the same way as the consumer key, with
                        // prefix "DN" against sms_DeviceRecord.DeviceNo.
                        device.DeviceNo = new sms_DeviceRecordService().StoreKeyWithType("DN", "yymmdd", 5, "sms_DeviceRecord", "DeviceNo");
                        device.ConsumerID = consumerID;
                        device.DeviceNickName = deviceNickName;
                        device.Organize = distributorID;
                        device.BillingMode = billingMode;
                        device.ProductCode = m.MaterialCode;
                        device.Brand = m.UsedBrand;
                        device.Category = m.UsedType;
                        device.DeviceNum = "1";
                        device.Model = m.Model;
                        device.SerialNum = "";
                        device.InstallAddr = province + city + town + address;
                        // The consumer's phone number is recorded as the creator of the record.
                        device.CreatePerson = consumerTel;
                        device.CreateDate = DateTime.Now;
                        device.Province = provinceCode;
                        device.City = cityCode;
                        device.Town = townCode;
                        // Status 0 is stored with the display name "正常". The record is typed
                        // "IOTDevice" and linked to the board through NetDeviceID.
                        device.DeviceStatus = 0;
                        device.DeviceStatusName = "正常";
                        device.ConsumerAddressId = addressId;
                        device.BuyDate = DateTime.Now;
                        device.DeviceType = "IOTDevice";
                        device.PurchasingChannel = "";
                        device.NetDeviceID = iotID;
                        new sms_DeviceRecordService().InsertDeviceRecord(device);
                        // Only newly inserted records are written to the device search service,
                        // using the device number, IoT id, material code, consumer and organize
                        // code.
                        new sms_DeviceSearchService().UpdateDeviceRecord(null, device.DeviceNo, iotID, m.MaterialCode, consumerID, distributorID);
                    }

                    // The board row is read again after the update, so the response returns the
                    // activation status, date and network point that were just written.
                    var iotModel = new sms_DeviceIOTBoardService().GetModel(ParamQuery.Instance().Select("*").AndWhere("DeviceID", iotID));
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(iotModel), "激活成功", context);
                }
            }
        }

    }
}
