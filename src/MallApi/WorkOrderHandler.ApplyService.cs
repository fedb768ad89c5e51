/*
 * Opens a service work order for a mall request. The request is checked in a fixed order: sign and
 * fields, then address geocoding, then brand and model against the material table, then service
 * type. The first check that fails writes one 406 failure response, and nothing after it runs.
 * When every check passes, a customer and a work order are built from the request and the lookups,
 * passed to ApplyWorkOrder together with the remaining raw fields, and its returned id picks the
 * final response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.Net;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 商城工单
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        protected void ApplyService(HttpContext context, string sign)
        {
            // Maps the external ServiceType codes to internal WorkType values. Its keys are also
            // the only accepted codes. "5" and "7" both give 用户培训 and differ only in the
            // RepairType set by the switch below.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("2", ((int)WorkType.使用故障).ToString());
            dic.Add("3", ((int)WorkType.以旧换新).ToString());
            dic.Add("5", ((int)WorkType.用户培训).ToString());
            dic.Add("7", ((int)WorkType.用户培训).ToString());

            // Names each request field that checkParam examines, each with a 1 or 0 flag that
            // checkParam interprets.
            Dictionary<string, int> pargram = new Dictionary<string, int>();
            pargram.Add("ClientID", 1);
            pargram.Add("ProID", 0);
            pargram.Add("FactoryWO", 0);
            pargram.Add("DeviceBrand", 1);
            pargram.Add("ServiceType", 1);
            pargram.Add("DeviceSUK", 1);
            pargram.Add("BuyTime", 0);
            pargram.Add("Name", 1);
            pargram.Add("Mobile", 1);
            pargram.Add("ServiceTime", 0);
            pargram.Add("Address", 1);
            pargram.Add("Seller", 1);
            pargram.Add("MaterialJson", 0);
            pargram.Add("NonceStr", 1);
            pargram.Add("Remark", 0);

            var req = context.Request;
            // checkParam also receives the sign. A non-empty return is the failure message, sent
            // back with 406.
            string error = checkParam(pargram, context, sign);
            if (!string.IsNullOrEmpty(error))
            {
                APIUtility.AjaxFail("0", error, HttpStatusCode.NotAcceptable, context);
                return;
            }

            // After the sign and required fields, geocoding the address comes first. Region fields
            // of the customer and the city passed to ApplyWorkOrder both come from it, so an
            // address that can't be found ends the request with 406.
            var addgeo = ApiUtils.GetGeoFromAddress("", req["Address"]);
            if (addgeo == null)
            {
                APIUtility.AjaxFail("0", "无法识别地址信息!", HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                // The city found from the geocoded point feeds both the address-code lookup and
                // ApplyWorkOrder.
                dynamic city = ApiUtils.GetCityNameFromGeo(addgeo.Value.lng, addgeo.Value.lat);
                dynamic addr = new sys_addressCodeService().GetAddress(city);

                // Brand text is trimmed and resolved to its Code under CodeType "usedbrand". That
                // code, the trimmed DeviceSUK and EquipmentType 整机 together select the material.
                // The model is checked before the service type, so a request with a wrong model
                // and a wrong type reports the model error.
                var code = new sys_codeService().GetField<string>(ParamQuery.Instance().Select("Code").AndWhere("Text", req["DeviceBrand"].Trim()).AndWhere("CodeType", "usedbrand"));
                string usersku = req["DeviceSUK"].Trim();
                var model = new sms_materialService().GetModel(ParamQuery.Instance().AndWhere("UsedBrand", code).AndWhere("Model", usersku).AndWhere("EquipmentType", ((int)EquipmentType.整机).ToString()), true);
                if (model == null || model.MaterialCode == null)
                {
                    APIUtility.AjaxFail("0", "该设备不在服务范围或是设备型号有误,请联系客服进行处理!", HttpStatusCode.NotAcceptable, context);
                }
                else if (!dic.ContainsKey(req["ServiceType"].Trim()))
                {
                    APIUtility.AjaxFail("0", "工单类型无法识别!", HttpStatusCode.NotAcceptable, context);
                }
                else
                {
                    // Name, Mobile and Address are used untrimmed. Region parts that are null in
                    // addr stay null, and Type is always "1284".
                    var user = new sms_Consumer() { Name = req["Name"], Province = (addr.Province != null ? addr.Province.ToString() : null), City = (addr.City != null ? addr.City.ToString() : null), Town = (addr.Town != null ? addr.Town.ToString() : null), Type = "1284", Mobile = req["Mobile"], DetailAddress = req["Address"] };
                    var work = new sms_WorkOrder()
                    {
                        ProductNo = model.MaterialCode,
                        ServiceType = dic[req["ServiceType"].Trim()],
                        Feedback = req["Remark"]
                    };
                    // Only the four keys of dic can reach this switch, and the default branch
                    // repeats the value used for "3".
                    switch (req["ServiceType"].Trim())
                    {
                        case "2":
                            work.RepairType = "1496";
                            break;
                        case "5":
                            work.RepairType = "1357";
                            break;
                        case "7":
                            work.RepairType = "1489";
                            break;
                        case "3":
                            work.RepairType = "1198";
                            break;
                        default:
                            work.RepairType = "1198";
                            break;
                    }
                    // Both dates are optional. A non-empty BuyTime that is not a date makes
                    // Convert.ToDateTime throw, and nothing here catches it. ServiceTime is stored
                    // as the raw string.
                    if (!string.IsNullOrEmpty(req["BuyTime"]))
                        work.BuyDate = Convert.ToDateTime(req["BuyTime"]);
                    if (!string.IsNullOrEmpty(req["ServiceTime"]))
                        work.ExpectDate = req["ServiceTime"];

                    // An id of 0 means the order was not created and is answered with 417, unlike
                    // the 406 used for rejected input. Any other id gives success.
                    int id = sms_MallConsumerMapService.GetInstance().ApplyWorkOrder(user, work, req["ClientID"], req["ProID"], req["Mobile"], req["Address"], req["Seller"], req["FactoryWO"], req["MaterialJson"], city);
                    if (id == 0)
                    {
                        APIUtility.AjaxFail("0", "提交工单失败!", HttpStatusCode.ExpectationFailed, context);
                    }
                    else
                    {
                        APIUtility.AjaxSuccess("0", "操作成功", context);
                    }
                }
            }

        }
    }
}
