/*
 * Request handlers that each answer by writing JSON to the response through APIUtility.
 * GetBrandInfoList and GetDeviceList first pass their required field names and the sign to
 * checkParam, and reply with a 406 failure if it returns a message. The brand list JSON is built
 * by hand from service rows, while device data is serialized with JsonAllStringConvert.
 */
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class DeviceHandler : MallBaseHandler
    {
        /// <summary>
        /// 获取品牌列表
        /// </summary>
        public void GetBrandInfoList(HttpContext context, string sign)
        {
            Dictionary<string, int> Params = new Dictionary<string, int>();
            Params.Add("NonceStr", 1);
            // A non-empty message from checkParam means the request failed validation, so the
            // method stops after the failure response.
            string msg = checkParam(Params, context, sign);
            if (!string.IsNullOrEmpty(msg))
            {
                APIUtility.AjaxFail("0", msg, HttpStatusCode.NotAcceptable, context);
                return;
            }

            HttpRequest request = context.Request;
            var list = new sys_codeService().GetValueTextListByTypeNoPeiJianBrand("UsedBrand");

            string json = string.Empty;
            // The JSON is built as text, for example rows A/1 and B/2 give
            // [{"text":"A","value":"1"},{"text":"B","value":"2"}].
            string data = "\"data\":[";
            if (list.Count > 0)
            {
                foreach (dynamic item in list)
                {
                    data += "{";
                    data += "\"text\":\"" + item.text.ToString() + "\",";
                    data += "\"value\":\"" + item.value.ToString() + "\"";
                    data += "},";
                }
                // This removes the comma after the last object before the array is closed. The
                // comma added after "]" is then trimmed again, so the result is
                // {"status":1,"data":[...]}.
                data = data.TrimEnd(',');
                data += "],";
                data = string.IsNullOrEmpty(data) ? data : data.TrimEnd(',');
                json = "{\"status\":1," + data + "}";
            }
            else
            {
                // An empty brand list still goes out through AjaxSuccess, but with status 0 and a
                // message instead of data.
                json = "{\"status\":0, \"msg\":\"暂无数据！\"}";
            }
            APIUtility.AjaxSuccess(json, "操作成功", context);
        }

        /// <summary>
        /// 通过手机号码获取关联的设备列表
        /// </summary>
        public void GetDeviceList(HttpContext context, string sign)
        {
            Dictionary<string, int> Params = new Dictionary<string, int>();
            Params.Add("Mobile", 1);
            Params.Add("NonceStr", 1);
            string msg = checkParam(Params, context, sign);
            if (!string.IsNullOrEmpty(msg))
            {
                APIUtility.AjaxFail("0", msg, HttpStatusCode.NotAcceptable, context);
                return;
            }

            HttpRequest request = context.Request;
            string mobile = request["Mobile"];

            sms_MallConsumerMapService consumerMapService = sms_MallConsumerMapService.GetInstance();

            // The Mobile value is passed on unchanged, and the service's result is serialized as
            // returned.
            dynamic data = consumerMapService.GetDeviceListByMobile(mobile);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 通过设备编号获取设备信息及滤芯信息
        /// </summary>
        public void GetDviceAndFilterDetail(HttpContext context, string sign)
        {
            HttpRequest request = context.Request;
            sms_DeviceRecordService recordService = new sms_DeviceRecordService();
            // The DeviceNo request field (null if absent) is the lookup key for the device and its
            // filter items.
            dynamic data = recordService.GetDeviceAndItemsInfo(request["DeviceNo"]);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 【设备控制版】通过位置编码获取设备信息及滤芯信息
        /// </summary>
        public void GetDeviceAndFilterDetail(HttpContext context, string sign)
        {
            HttpRequest request = context.Request;
            sms_DeviceRecordService recordService = new sms_DeviceRecordService();
            // Same lookup as GetDviceAndFilterDetail, but the key comes from the PositionCode
            // field.
            dynamic data = recordService.GetDeviceAndItemsInfo(request["PositionCode"]);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }
    }
}
