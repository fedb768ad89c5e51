/*
 * Handles an agent's request to edit a customer record. It first checks that the worker's enabled
 * account has an organization, then reads the JSON body and resolves the dash-separated region
 * string into address codes. It updates the customer's name and interest fields, then links an
 * existing address row, matched by the full concatenated address, or inserts a new one. Each
 * failure writes a response through APIUtility.AjaxFail and ends the request, and success writes
 * AjaxSuccess.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Data;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// Every outcome is reported by writing to the HTTP response through APIUtility, not by a
        /// return value.
        /// </summary>
        public void EditCustomer(SecureWorker user, HttpContext context)
        {
            // Selects only OrganizeCode for an enabled user whose UserCode matches the worker; a
            // missing user or an empty organization leads to the account-error response.
            sys_user sysUser = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", (object)user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (sysUser != null && !string.IsNullOrEmpty(sysUser.OrganizeCode))
            {
                string json = getJson(context);
                // The name, detailaddress and address keys are read directly, while the three
                // interest keys below are optional and become empty strings when absent.
                Newtonsoft.Json.Linq.JObject jObject = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(json);
                string name = jObject["name"].ToString();
                string detailAddress = jObject["detailaddress"].ToString();
                string address = jObject["address"].ToString();
                string interestedDegree = "";
                if (jObject["InterestedDegree"] != null)
                    interestedDegree = jObject["InterestedDegree"].ToString();
                string interestedCategoriesCode = "";
                if (jObject["InterestedCategoriesCode"] != null)
                    interestedCategoriesCode = jObject["InterestedCategoriesCode"].ToString();
                string interestedCategoriesText = "";
                if (jObject["InterestedCategoriesText"] != null)
                    interestedCategoriesText = jObject["InterestedCategoriesText"].ToString();
                if (!string.IsNullOrEmpty(address))
                {
                    // Splits on '-' into province, city and district, so "A-B-C" gives province A,
                    // city B, district C; when the second segment equals the fixed marker string,
                    // the province name is used as the city.
                    string[] strArray = address.Split('-');
                    var dictionary = new Dictionary<string, string>()
                    {
                      {
                        "province",
                        strArray[0]
                      },
                      {
                        "city",
                        strArray[1] == "市辖区" ? strArray[0] : strArray[1]
                      },
                      {
                        "district",
                        strArray[2]
                      }
                    };
                    // Resolves the region names into codes and display names, which are read
                    // dynamically below as ProvinceName, Province, CityName, City, TownName and
                    // Town.
                    dynamic addressOnline = new sys_addressCodeService().GetAddressOnline((IDbContext)null, dictionary);
                    string consumerId = "";
                    // consumerID is checked only after the address check, so an empty address
                    // reports the address error even when the ID is also missing.
                    if (jObject["consumerID"] != null)
                        consumerId = jObject["consumerID"].ToString();
                    else
                    {
                        APIUtility.AjaxFail("0", "客户档案编号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                    int addressId = 0;
                    // Selects only ConsumerID, to confirm that the record exists before anything
                    // is written.
                    sms_Consumer consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("ConsumerID").From("sms_Consumer").AndWhere("ConsumerID", consumerId, Cp.Equal), true);
                    if (consumer != null && !string.IsNullOrEmpty(consumer.ConsumerID))
                    {
                        // Overwrites the name and all three interest fields, so an interest key
                        // left out of the request sets that column to an empty string.
                        new sms_ConsumerService().Update(ParamUpdate.Instance().Column("Name", name).Column("InterestedDegree", interestedDegree).Column("InterestedCategoriesCode", interestedCategoriesCode).Column("InterestedCategoriesText", interestedCategoriesText).AndWhere("ConsumerID", consumerId));
                        // Looks up an address whose DetailAddress equals the province, city and
                        // town names joined with the detail text; the insert below stores that
                        // same concatenation, so a later edit with the same address finds it.
                        sms_ConsumerAddress byCondition = new sms_ConsumerAddressService().GetModel(ParamQuery.Instance().Select("ConsumerID,ID").From("sms_ConsumerAddress").AndWhere("DetailAddress", addressOnline.ProvinceName + addressOnline.CityName + addressOnline.TownName + detailAddress));
                        if (byCondition != null && !string.IsNullOrEmpty(byCondition.ConsumerID))
                            addressId = byCondition.ID;
                        else
                        {
                            // A new row keeps both the region codes and the names, with the raw
                            // detail text in Address and Deleted set to 0.
                            sms_ConsumerAddress consumerAddress = new sms_ConsumerAddress()
                            {
                                ConsumerID = consumer.ConsumerID,
                                ProvinceName = addressOnline.ProvinceName,
                                Province = addressOnline.Province,
                                City = addressOnline.City,
                                CityName = addressOnline.CityName,
                                TownName = addressOnline.TownName,
                                Town = addressOnline.Town,
                                DetailAddress = ((addressOnline.ProvinceName + addressOnline.CityName + addressOnline.TownName + detailAddress)),
                                Address = detailAddress,
                                Deleted = 0
                            };
                            addressId = new sms_ConsumerService().InsertInfo((IDbContext)null, consumerAddress);
                        }
                        // The same success response is sent whether an existing address was
                        // matched or a new one was inserted.
                        APIUtility.AjaxSuccess("1", "操作成功", context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "客户档案信息错误!", HttpStatusCode.MethodNotAllowed, context);
                    }
                }
                else
                {
                    APIUtility.AjaxFail("0", "地址信息不能为空!", HttpStatusCode.MethodNotAllowed, context);
                }
            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
    }
}
