/*
 * Edits the customer linked to a water valve device on behalf of the calling worker's
 * organization. The worker must be an enabled user with an organization code. The JSON body then
 * supplies a name, mobile, device number, detail address and a dash-separated region. The region
 * is resolved to coded province, city and district names. The customer is found by phone within
 * the organization or created, an address row is reused or inserted, and the device record is then
 * pointed at that customer and address.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Newtonsoft.Json.Linq;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : Bralera.Web.WebAPI.API.BaseHandler
    {
        /// <summary>
        /// 编辑水阀客户信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void EditDeviceCustomerInfo(Bralera.Models.SecureWorker user, HttpContext context)
        {
            // Only enabled users with a non-empty OrganizeCode go on; otherwise the method returns
            // without writing any response.
            var userinfo = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            if (userinfo != null && !string.IsNullOrEmpty(userinfo.OrganizeCode))
            {
                string result = getJson(context);
                // Each field read below must be present: a missing key yields a null token, and
                // ToString then throws.
                JObject json = (JObject)JsonConvert.DeserializeObject(result);
                string name = json["name"].ToString();//水表客户名称
                string mobile = json["mobile"].ToString();//水表客户手机号码
                string deviceno = json["deviceno"].ToString();//设备号码
                string detailaddress = json["detailaddress"].ToString();//地址
                string address = json["address"].ToString();
                if (!string.IsNullOrEmpty(address))
                {
                    string[] arr = address.Split('-');
                    // The region needs at least three dash-separated parts; for example "P-C-D"
                    // gives province P, city C and district D. When the city part is 市辖区, the
                    // province name is used as the city instead.
                    var dict = new Dictionary<string, string> { { "province", arr[0] }, { "city", arr[1] == "市辖区" ? arr[0] : arr[1] }, { "district", arr[2] } };
                    var model = new sys_addressCodeService().GetAddressOnline(null, dict);
                    string newid = "";
                    int id = 0;
                    // The mobile is trimmed and its single quotes are doubled because it is
                    // embedded directly in the raw SQL condition below. That condition matches it
                    // against any of Mobile, Tel or Phone among undeleted customers of the
                    // worker's organization.
                    string safeMobile = Convert.ToString(mobile).Trim().Replace("'", "''");
                    var consummodel = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("ConsumerID").From("sms_Consumer").AndWhere("Organize", userinfo.OrganizeCode).AndWhere("Deleted", 0).AndWhere("", $"(Mobile = '{safeMobile}' or Tel = '{safeMobile}' or Phone = '{safeMobile}')", Cp.SQL));
                    if (consummodel != null && !string.IsNullOrEmpty(consummodel.ConsumerID))
                    {
                        newid = consummodel.ConsumerID;
                        // A matched customer keeps its ID and stored phone numbers; only its name
                        // is overwritten.
                        new sms_ConsumerService().Update(ParamUpdate.Instance().Column("Name", name).AndWhere("ConsumerID", newid));
                        // An address row is reused only when its DetailAddress equals the same
                        // province+city+town+detail concatenation that is written on insert, so
                        // the two expressions must stay identical.
                        var jcmodel = new sms_ConsumerAddressService().GetModel(ParamQuery.Instance().Select("ConsumerID,ID").From("sms_ConsumerAddress").AndWhere("ConsumerID", newid).AndWhere("DetailAddress", model.ProvinceName + model.CityName + model.TownName + detailaddress));
                        if (jcmodel!=null&&!string.IsNullOrEmpty(jcmodel.ConsumerID))
                        {
                            id = jcmodel.ID;
                        }
                        else
                        {
                            sms_ConsumerAddress consumer = new sms_ConsumerAddress();
                            consumer.ConsumerID = consummodel.ConsumerID;
                            consumer.ProvinceName = model.ProvinceName;
                            consumer.Province = model.Province;
                            consumer.City = model.City;
                            consumer.CityName = model.CityName;
                            consumer.TownName = model.TownName;
                            consumer.Town = model.Town;
                            consumer.DetailAddress = model.ProvinceName + model.CityName + model.TownName + detailaddress;
                            consumer.Address = detailaddress;
                            consumer.Deleted = 0;
                            // The value returned by InsertInfo becomes the ConsumerAddressId that
                            // is linked to the device.
                            id = new Bralera.Models.sms_ConsumerService().InsertInfo(null, consumer);
                        }
                        // Every device record with this device number is relinked to the customer
                        // and address.
                        new sms_DeviceRecordService().Update(ParamUpdate.Instance().Column("ConsumerID", newid).Column("ConsumerAddressId", id).AndWhere("deviceno", deviceno));
                    }
                    else
                    {
                        // With no phone match, a new ConsumerID is generated by the service, and
                        // the customer is inserted with the untrimmed mobile, the creating worker
                        // and the status 正常.
                        newid = new Bralera.Models.sms_ConsumerService().StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                        new sms_ConsumerService().Insert(ParamInsert.Instance().Column("ConsumerID", newid).Column("Name", name).Column("Organize", userinfo.OrganizeCode).Column("Mobile", mobile).Column("CreateDate", System.DateTime.Now).Column("CreatePerson", user.WorkerCode).Column("Deleted", "0").Column("Status", "正常"));
                        sms_ConsumerAddress consumer = new sms_ConsumerAddress();
                        consumer.ConsumerID = newid;
                        consumer.ProvinceName = model.ProvinceName;
                        consumer.Province = model.Province;
                        consumer.City = model.City;
                        consumer.CityName = model.CityName;
                        consumer.TownName = model.TownName;
                        consumer.Town = model.Town;
                        consumer.DetailAddress = model.ProvinceName + model.CityName + model.TownName + detailaddress;
                        consumer.Address = detailaddress;
                        consumer.Deleted = 0;
                        id = new Bralera.Models.sms_ConsumerService().InsertInfo(null, consumer);
                        new sms_DeviceRecordService().Update(ParamUpdate.Instance().Column("ConsumerID", newid).Column("ConsumerAddressId", id).AndWhere("deviceno", deviceno));
                    }
                    // Success is reported after either branch.
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
                else
                {
                    // An empty region rejects the request with HTTP 405, and no data is changed.
                    APIUtility.AjaxFail("0", "地址信息不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                }
            }
        }
    }
}
