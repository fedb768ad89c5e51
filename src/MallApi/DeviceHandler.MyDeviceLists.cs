/*
 * Exposes endpoints that look up devices, delete records and list brands and categories; each one
 * reads query values from the request, passes them to a record or code service, and writes the
 * serialized result through APIUtility.AjaxSuccess with the same success message. Del is the only
 * one that checks its parameters and the sign through checkParam. It also passes the table and
 * column names through IsSafeName before they are used to build the delete. GetBrandCategory is
 * the only endpoint that first turns an APPID into an organize value through the app settings
 * table.
 */
using System.Web;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using System.Text.RegularExpressions;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class DeviceHandler : MallBaseHandler
    {
        public void MyDevicesByAddress(HttpContext context)
        {
            var request = context.Request;
            string mobile = request["mobile"];
            string deviceno = request["deviceno"] ?? "";
            string type = request["type"] ?? "";
            var service = new sms_DeviceRecordService();
            // A missing deviceno or type becomes an empty string, but mobile is passed on even
            // when it is null; the raw device list is then regrouped by MyDevicesByAddress before
            // it is serialized.
            var data = service.GetMyDevices(mobile,deviceno, type, "");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(service.MyDevicesByAddress(data)),"操作成功",context);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="context"></param>
        public void Del(HttpContext context, string sign)
        {
            // Every parameter key is given the value 0 here; a non-empty message from checkParam
            // ends the request with 406 before any request value is read.
            string msg = checkParam(new Dictionary<string, int> { { "id", 0 }, { "col", 0 }, { "table", 0 } }, context, sign);
            if (!string.IsNullOrEmpty(msg))
            {
                APIUtility.AjaxFail("0", msg, System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            var request = context.Request;
            string id = request["id"];
            string col = request["col"];
            string table = request["table"];
            // The table and column names come straight from the request and are placed into the
            // delete, so both must pass IsSafeName; a name that fails gets a success reply with
            // data 0, and nothing is deleted.
            if (!IsSafeName(table) || !IsSafeName(col))
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(0), "操作成功", context);
                return;
            }
            // Deletes from the named table every row whose named column equals id, and returns the
            // service's result unchanged.
            ParamDelete param = ParamDelete.Instance().From(table).AndWhere(col, id);
            var Result = new sms_DeviceRecordService().Delete(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(Result), "操作成功", context);
        }

        /// <summary>
        /// Accepts null, empty, or an identifier of ASCII letters, digits and underscores that does
        /// not start with a digit; for example "sms_Device1" passes, and "1a" and "a-b" fail.
        /// </summary>
        private static bool IsSafeName(string name)
        {
            return string.IsNullOrEmpty(name) || Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_]*$");
        }

        public void GetMyDeviceList(HttpContext context)
        {
            var request = context.Request;
            string mobile = request["Mobile"];
            List<object> data = new sms_DeviceRecordService().GetMyDeviceList(mobile);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }
        public void GetMySecurityDeviceList(HttpContext context)
        {
            var request = context.Request;
            string mobile = request["Mobile"];
            List<object> data = new sms_DeviceRecordService().GetMySecurityDeviceList(mobile);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        public void GetMySecurityDeviceListNew(HttpContext context)
        {
            var request = context.Request;
            string mobile = request["Mobile"];
            List<object> data = new sms_DeviceRecordService().GetMySecurityDeviceListNew(mobile);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        public void ResponseRecord(HttpContext context)
        {
            string requestId = context.Request["requestId"];
            if (!string.IsNullOrEmpty(requestId))
            {
                new sys_WXPushRecordService().ResponseRecord(requestId);
            }
            // The requestId is echoed back as the data even when it is missing, and in that case
            // no push record is touched.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(requestId), "操作成功", context);
        }

        public void GetDeviceByDeviceId(HttpContext context)
        {
            string deviceId = context.Request["deviceId"];
            sms_DeviceRecordService service = new sms_DeviceRecordService();
            var data = service.GetDeviceByDeviceId(deviceId);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        public void GetDeviceByBarCode(HttpContext context)
        {
            string barCode = context.Request["barCode"];
            sms_DeviceRecordService service = new sms_DeviceRecordService();
            var data = service.GetDeviceByBarCode(barCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }


        /// <summary>
        /// The service returns a plain string, which is serialized as a JSON string rather than as
        /// an object.
        /// </summary>
        public void GetDeviceIdByDeviceNo(HttpContext context)
        {
            string deviceNo = context.Request["deviceNo"];
            sms_DeviceRecordService service = new sms_DeviceRecordService();
            string data = service.GetDeviceIdByDeviceNo(deviceNo);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 获取品牌及类型 eg:http://localhost:33370/WebAPI/MallApi/DeviceHandler.ashx?method=GetBrandCategory
        /// </summary>
        /// <param name="context"></param>
        public void GetBrandCategory(HttpContext context)
        {
            sys_codeService sys_CodeService = new sys_codeService();
            string APPID = context.Request["APPID"] ?? "";
            string organize = "";
            // Without an APPID, or when no app settings row has that MerchantNo, organize stays
            // empty and is passed to GetBrandCategory as an empty string.
            if (!string.IsNullOrEmpty(APPID))
            {
                var model = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID),true);
                if (model != null)
                {
                    organize = model.Organize;
                }
            }
            var data = sys_CodeService.GetBrandCategory(organize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 根据品牌或类型传入想要的类型，获取所有的结果 eg:http://localhost:33370/WebAPI/MallApi/DeviceHandler.ashx?method=GetBrandOrCategory&&Type=usedbrand&&Brand=iphone
        /// </summary>
        /// <param name="context"></param>
        public void GetBrandOrCategory(HttpContext context)
        {
            sys_codeService sys_CodeService = new sys_codeService();
            string Type = context.Request["Type"];
            string Brand = context.Request["Brand"];
            var data = sys_CodeService.GetBrandOrCategory(Type, Brand);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 获取品牌列表
        /// </summary>
        /// <param name="context"></param>
        public void GetMUIBrandList(HttpContext context)
        {
            sys_codeService sys_CodeService = new sys_codeService();
            var data = sys_CodeService.GetMuiPickerCode("usedbrand", "205");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }
    }
}
