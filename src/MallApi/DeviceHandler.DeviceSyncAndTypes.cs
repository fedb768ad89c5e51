/*
 * These HTTP handler actions read device or brand parameters from the request and answer with
 * JSON. NetIsActive asks an external device service for a device's latest status and reports
 * whether it is pending activation. SynchronizeDevice looks up the local device record by its
 * network ID and reports the remaining and elapsed service days. The test and GetDeviceType
 * actions list the device types that have materials for a brand, as a nested type/model list or as
 * a paged flat list. Each action writes its response through APIUtility or Response.Write and then
 * ends.
 */
using System;
using System.Collections.Generic;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
using Bralera.Web.Areas.Sms.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using Bralera.Core;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class DeviceHandler : MallBaseHandler
    {
        /// <summary>
        /// Answers with success code "1" only when the external status maps to the
        /// pending-activation text, and with "0" for any other status; both are sent as successful
        /// responses.
        /// </summary>
        public void NetIsActive(HttpContext context)
        {
            var request = context.Request;
            string DeviceID = request["DeviceID"];
            //设备存入之后会得到一个物联编码通过这个物联编码获取设备数据      
            if (string.IsNullOrEmpty(DeviceID))
            {
                APIUtility.AjaxFail("0", "设备物联编码不能为空", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            sms_DeviceRecordService sms_DeviceRecordService = new sms_DeviceRecordService();
            string methodName = "App.Device_DeviceCmd.GetLatestData";
            // A null result means the external service has no data for this ID, which is answered
            // with 410 Gone.
            var JsonResult = sms_DeviceRecordService.GetForeignDeviceInfo(methodName, DeviceID);
            if (JsonResult == null)
            {
                APIUtility.AjaxFail("0", "设备信息不匹配", System.Net.HttpStatusCode.Gone, context);
                return;
            }
            dynamic jobj = JsonConvert.DeserializeObject<JObject>(JsonResult["data"].ToString());
            // A missing dStatus falls back to code 6 before mapping, and a non-numeric value makes
            // Convert.ToInt32 throw.
            string jobstatus = sms_DeviceRecordService.GetForeignDeviceType(Convert.ToInt32(jobj.dStatus != null ? jobj.dStatus.ToString() : "6"));
            if (jobstatus == "待激活")
            {
                APIUtility.AjaxSuccess("1", "操作成功", context);
                return;
            }
            APIUtility.AjaxSuccess("0", "操作成功", context);
            return;
        }
        /// <summary>
        /// 同步信联童章状态
        /// </summary>
        public void SynchronizeDevice(HttpContext context)
        {
            var request = context.Request;
            string DeviceID = request["DeviceID"];
            // These zero defaults are sent as they are when DeviceID is empty.
            int leftday = 0;
            int usedday = 0;
            string jsonstr = "";
            //设备存入之后会得到一个物联编码通过这个物联编码获取设备数据      
            if (string.IsNullOrEmpty(DeviceID))
            {
                // The error payload still uses text/plain and the default HTTP status, and only
                // the status field set to 0 marks the failure.
                jsonstr = "{\"leftday\":" + leftday + ",\"usedday\":" + usedday + ",\"info\":\"参数错误\",\"status\":0}";
                context.Response.ContentType = "text/plain";
                context.Response.Write(jsonstr);
            }
            else { 
                sms_DeviceRecordService sms_DeviceRecordService = new sms_DeviceRecordService();
                var Model = sms_DeviceRecordService.GetModel(ParamQuery.Instance().AndWhere("NetDeviceID", DeviceID.Trim()), true);
                if (Model != null && !string.IsNullOrEmpty(Model.DeviceNo))
                {
                    if (Model.ServiceEndTime.HasValue)
                    {
                        DateTime endtime = Convert.ToDateTime(Model.ServiceEndTime.Value);
                        DateTime todaytime = DateTime.Now;
                        // Only calendar dates are compared, so the time of day is ignored: an end
                        // on the 10th seen on the 3rd gives 7, and a past end date gives a
                        // negative value that is clamped to 0.
                        TimeSpan ts = endtime.Date - todaytime.Date;
                        leftday = (ts.Days > 0 ? ts.Days : 0);
                    }
                    if (Model.ServiceBeginTime.HasValue)
                    {
                        DateTime startime = Convert.ToDateTime(Model.ServiceBeginTime.Value);
                        DateTime todaytime = DateTime.Now;
                        // For example, a start on the 1st seen on the 3rd gives 2, and a start
                        // today or in the future gives 0.
                        TimeSpan ts = todaytime.Date - startime.Date;
                        usedday = (ts.Days > 0 ? ts.Days : 0);
                    }
                    jsonstr = "{\"leftday\":" + leftday + ",\"usedday\":" + usedday + ",\"info\":\"获取成功\",\"status\":1}";
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(jsonstr);
                }
                else
                {
                    // An unknown device, or one without a DeviceNo, gets a fixed 365 days left and
                    // 0 used, still with status 1.
                    jsonstr = "{\"leftday\":365,\"usedday\":0,\"info\":\"获取成功\",\"status\":1}";
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(jsonstr);
                }
            }
        }
        /// <summary>
        /// 信联设备型号
        /// </summary>
        public void test(HttpContext context, string sign)
        {
            string UsedBrand = "206";
            sms_materialService matservice = new sms_materialService();

            //信联设备类型
            var dictype = matservice.GetDynamicList(ParamQuery.Instance().Select("Code as UsedTypeCode,Text as UsedTypeName").From(string.Format(@"dbo.sys_code where Code in (
select UsedType from sms_material where UsedBrand='{0}' and EquipmentType='618' and UsedType is not null and UsedType!='' group by UsedType)", UsedBrand)).OrderBy("Text asc"));
            //信联设备型号
            var typedic = new List<dynamic>();
            // One extra query runs per type to collect its distinct models, so the cost grows with
            // the number of types.
            foreach (var item in dictype)
            { 
                // The non-empty model condition is passed as raw SQL through Cp.SQL, not as a
                // field/value pair.
                var data = matservice.GetDynamicList(ParamQuery.Instance().Select("model").AndWhere("UsedBrand", UsedBrand).AndWhere("EquipmentType", sms_materialService.Device).
                    AndWhere("124", "model is not null and model!=''", Cp.SQL).AndWhere("UsedType", item.UsedTypeCode.ToString()).GroupBy("model"));
                typedic.Add(new { id = item.UsedTypeCode, name = item.UsedTypeName, text = data });
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(typedic), "操作成功", context);
        }
        public void GetDeviceType(HttpContext context, string sign)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            dic.Add("PageSize",0);
            dic.Add("PageNum",0);
            dic.Add("BrandID",1);
            dic.Add("NonceStr",1);
            // Any non-empty message from checkParam stops the request with 406 before any
            // parameter is parsed.
            string msg = checkParam(dic, context, sign);
            if(!string.IsNullOrEmpty(msg))
            {
                  APIUtility.AjaxFail("0", msg, System.Net.HttpStatusCode.NotAcceptable, context);
                  return;
            } 

            var request = context.Request;
            sys_codeService codeservice = new sys_codeService();
            // Despite its name, PageIndex holds the page size. A value of 0 from CheckNum falls
            // back to 10 rows per page, and PageNum falls back to page 1.
            int PageIndex = (CheckNum(request["PageSize"])==0? 10 : CheckNum(request["PageSize"]));
            int PageNum  = (CheckNum(request["PageNum"])==0? 1	: CheckNum(request["PageNum"]));
            string UsedBrand = request["BrandID"].Trim();
            // Single quotes in BrandID are doubled before it is placed inside the quoted SQL
            // literal below.
            sms_materialService matservice = new sms_materialService();
            //信联设备类型
            var obj = matservice.GetDynamicListWithPaging(ParamQuery.Instance().Select("Code as UsedTypeCode,Text as UsedTypeName").
                From(string.Format(@"dbo.sys_code where Code in (
select UsedType from sms_material where UsedBrand='{0}' and EquipmentType='618' and UsedType is not null and UsedType!='' group by UsedType)", UsedBrand.Replace("'", "''"))).OrderBy("Text asc").Paging(PageNum, PageIndex));
            // Only the current page's rows are serialized, so the caller receives no total count.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(obj.rows), "操作成功", context);
        }
    }
}
