/*
 * Adds a customer for the calling agent's organization from a JSON request body, or reuses a
 * matching one. It looks up the agent's organization code, reads the customer fields, and turns
 * the hyphen-separated address into region names and codes. It then looks for a consumer in that
 * organization by phone. A known consumer either has its name and interest fields updated, when
 * the same full address already exists, or gets a new address row. An unknown phone creates a
 * consumer and its first address.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 代理模块
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {

        /// <summary>
        /// 新增客户
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CreateCustomer(SecureWorker user, HttpContext context)
        {
            // Loads the caller's enabled user row only for its OrganizeCode, which scopes the
            // consumer search and stamps new consumers.
            sys_userService userService = new sys_userService();

            sys_user userModel = userService.GetModel(ParamQuery.Instance().
                Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).
                AndWhere("IsEnable", 1), true);
            // Everything below runs only when the caller maps to an enabled user with a non-empty
            // organization code.
            if (userModel != null && !String.IsNullOrEmpty(userModel.OrganizeCode))
            {
                string jsonStr = getJson(context);


                JObject jObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jsonStr);
                // name, mobile, detailaddress and address are read without a presence check, while
                // the three interest fields below fall back to empty strings when absent.
                string name = jObject["name"].ToString();//姓名
                string mobile = jObject["mobile"].ToString();
                string detailaddress = jObject["detailaddress"].ToString(); ;
                string address = jObject["address"].ToString();
                string InterestedDegree = "";//意向度
                if (jObject["InterestedDegree"] != null)
                {
                    InterestedDegree = jObject["InterestedDegree"].ToString();
                };
                string InterestedCategoriesCode = "";//意向品类编码
                if (jObject["InterestedCategoriesCode"] != null)
                {
                    InterestedCategoriesCode = jObject["InterestedCategoriesCode"].ToString();
                };
                string InterestedCategoriesText = "";//意向品类编码文本
                if (jObject["InterestedCategoriesText"] != null)
                {
                    InterestedCategoriesText = jObject["InterestedCategoriesText"].ToString();
                };
                // An empty address skips all writes and returns the failure response at the end of
                // the method.
                if (!string.IsNullOrEmpty(address))
                {
                    // Expects province-city-district, for example "A-市辖区-C". In that case city
                    // becomes "A", because the middle part is replaced by the province, and
                    // district becomes "C".
                    string[] citys = address.Split('-');
                    Dictionary<string, string> searchCityMap = new Dictionary<string, string>();
                    searchCityMap.Add("province", citys[0]);
                    searchCityMap.Add("city", citys[1] == "市辖区" ? citys[0] : citys[1]);
                    searchCityMap.Add("district", citys[2]);
                    // The resolved province, city and town names and codes in cityCode feed both
                    // the duplicate-address check and every address insert below.
                    var cityCode = new sys_addressCodeService().GetAddressOnline(null, searchCityMap);

                    var consumerID = "";
                    int addressId = 0;

                    // The trimmed mobile is used only for matching; the insert below stores the
                    // value as received.
                    string mobileValue = Convert.ToString(mobile).Trim();
                    sms_Consumer consumerModel = null;
                    // Checks the Mobile, Tel and Phone columns in that order, among non-deleted
                    // consumers of the same organization, and stops at the first column that
                    // yields a ConsumerID.
                    foreach (string phoneColumn in new[] { "Mobile", "Tel", "Phone" })
                    {
                        consumerModel = (new sms_ConsumerService()).GetModel(ParamQuery.Instance().
                            Select("ConsumerID").From("sms_Consumer").AndWhere("Deleted", '0').AndWhere("Organize", userModel.OrganizeCode).AndWhere(phoneColumn, mobileValue), true);
                        if (consumerModel != null && !String.IsNullOrEmpty(consumerModel.ConsumerID))
                        {
                            break;
                        }
                    }

                    if (consumerModel != null && !String.IsNullOrEmpty(consumerModel.ConsumerID))
                    {
                        consumerID = consumerModel.ConsumerID;

                        // The key is the concatenation of the resolved province, city and town
                        // names and the detail text. It must be built exactly like DetailAddress
                        // in both inserts, or a repeat request would not find the stored row.
                        var addressModel = (new sms_ConsumerAddressService()).GetModel(ParamQuery.Instance().Select("ConsumerID,ID").From("sms_ConsumerAddress").
                    AndWhere("ConsumerID", consumerID).AndWhere("DetailAddress", cityCode.ProvinceName + cityCode.CityName + cityCode.TownName + detailaddress));
                        if (addressModel != null && !String.IsNullOrEmpty(addressModel.ConsumerID))
                        {
                            // When the address already exists, only the consumer's name and
                            // interest fields change. Mobile, organization and the address rows
                            // are left as they are.
                            addressId = addressModel.ID;
                            (new sms_ConsumerService()).Update(ParamUpdate.Instance().
                                      Column("Name", name).
                                      Column("InterestedDegree", InterestedDegree).
                                      Column("InterestedCategoriesCode", InterestedCategoriesCode).
                                      Column("InterestedCategoriesText", InterestedCategoriesText).
                                      AndWhere("ConsumerID", consumerID));

                        }
                        else
                        {

                            // When the phone matches but the address is new, an address row is
                            // added. The consumer's name and interest fields are not updated on
                            // this path.
                            var addressInfo = new sms_ConsumerAddress()
                            {
                                ConsumerID = consumerModel.ConsumerID,
                                ProvinceName = cityCode.ProvinceName,//收件人省,
                                Province = cityCode.Province,//收件人省编码,
                                City = cityCode.City,//收件人市编码,
                                CityName = cityCode.CityName,//收件人市,
                                TownName = cityCode.TownName,//收件人区,
                                Town = cityCode.Town,//收件人区编码,
                                DetailAddress = cityCode.ProvinceName + cityCode.CityName + cityCode.TownName + detailaddress,//收件人详细地址,
                                Address = detailaddress,
                                Deleted = 0
                            };

                            addressId = (new sms_ConsumerService()).InsertInfo(null, addressInfo);
                        }


                    }
                    else
                    {
                        // No consumer matched, so a new ConsumerID is generated by
                        // StoreKeyWithType against sms_Consumer.ConsumerID before the consumer row
                        // is inserted.
                        consumerID = (new sms_ConsumerService()).StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                        new sms_ConsumerService().Insert(ParamInsert.Instance().
                            Column("ConsumerID", consumerID).
                            Column("InterestedDegree", InterestedDegree).
                                      Column("InterestedCategoriesCode", InterestedCategoriesCode).
                                      Column("InterestedCategoriesText", InterestedCategoriesText).
                            Column("Name", name).
                            Column("Type", "19608").//客户
                             Column("Organize", userModel.OrganizeCode).//组织
                            Column("Mobile", mobile).
                            Column("Deleted", "0").Column("Status", "正常"));
                        // The address row carries the new ConsumerID, so it is written after the
                        // consumer insert that creates that key.
                        var addressInfo = new sms_ConsumerAddress()
                        {
                            ConsumerID = consumerID,
                            ProvinceName = cityCode.ProvinceName,//收件人省,
                            Province = cityCode.Province,//收件人省编码,
                            City = cityCode.City,//收件人市编码,
                            CityName = cityCode.CityName,//收件人市,
                            TownName = cityCode.TownName,//收件人区,
                            Town = cityCode.Town,//收件人区编码,
                            DetailAddress = cityCode.ProvinceName + cityCode.CityName + cityCode.TownName + detailaddress,//收件人详细地址,
                            Address = detailaddress,
                            Deleted = 0
                        };
                        addressId = (new sms_ConsumerService()).InsertInfo(null, addressInfo);

                    }

                    // The same success response is sent on all three paths: updated, new address
                    // and new consumer.
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
                else
                {
                    // Sent when the address field is empty, with HTTP status MethodNotAllowed.
                    APIUtility.AjaxFail("0", "地址信息不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                }

            }

        }
    }
}
