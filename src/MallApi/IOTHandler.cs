/*
 * Serves a mall-facing HTTP API. GET requests return an organization's settings, its product list
 * or one product's detail. POST requests pass device reminder and alarm JSON to a reminder
 * service. Each GET method checks its own named parameter and the sign through checkParam before
 * querying, while POST checks once up front with an empty parameter set. Product image paths are
 * rewritten against the configured ProductImg base before serializing, and each import logs its
 * payload, calls one service method and maps a result of 1 to code "1".
 */
using System;
using System.Collections.Generic;
using Bralera.Web.WebAPI.API;
using System.Web;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// Overrides the POST and GET hooks of MallBaseHandler; each hook receives the api key, the
    /// HttpContext and the request sign.
    /// </summary>
    public class IOTHandler : MallBaseHandler
    {
        /// <summary>
        /// POST keys map one-to-one to device import methods. Each import reads the request body
        /// itself; the sign is checked here (it covers no request parameter) and not passed on.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context,string sign)
        {
            // A non-empty string from checkParam is used as the rejection message and sent with
            // 403 before any import runs.
            string error = checkParam(new Dictionary<string, int>(), context, sign);
            if (!string.IsNullOrEmpty(error))
            {
                APIUtility.AjaxFail("0", error, HttpStatusCode.Forbidden, context);
                return;
            }
            // Keys are matched as exact, case-sensitive strings; an unmatched POST key is answered
            // with 501.
            switch (apiKey)
            {
                case "ImportDeviceRenewReminder":
                    ImportDeviceRenewReminder(context);
                    break;
                case "ImportFilterReplaceReminder":
                    ImportFilterReplaceReminder(context);
                    break;
                case "ImportDeviceAlarms":
                    ImportDeviceAlarms(context);
                    break;
                case "ImportDeviceAlarmReport":
                    ImportDeviceAlarmReport(context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }



        protected override void HandleHttpGET(string apiKey, HttpContext context,string sign)
        {
            // Each GET method does its own checkParam call, because each names a different
            // required parameter; an unmatched key falls to the empty default and this method
            // writes no reply.
            switch (apiKey)
            {
                case "GetProductList":
                    GetProductList(context,sign);
                    break;
                case "GetProductDetail":
                    GetProductDetail(context,sign);
                    break;
                case "GetOrganizeSetting":
                    GetOrganizeSetting(context,sign);
                    break;
                default:
                    break;
            }
        }

        public void GetOrganizeSetting(HttpContext context, string sign)
        {
         
            // appid is the only parameter named to checkParam here.
            string error = checkParam(new Dictionary<string, int> { { "appid", 0 } }, context, sign);
            if (!string.IsNullOrEmpty(error))
            {
                APIUtility.AjaxFail("0", error, HttpStatusCode.Forbidden, context);
                return;
            }
            string appid = context.Request["appid"];
            // Joins each organization to its app settings and keeps rows whose MerchantNo equals
            // the appid, so the appid selects an organization through its merchant number.
            dynamic result = new sys_organizeService().GetDynamic(ParamQuery.Instance()
              .Select("A.*")
              .From(" sys_organize a left join sys_OrganizeAppSettings b on a.OrganizeCode=b.Organize ")
              .AndWhere("B.MerchantNo", appid),true);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        public void GetProductList(HttpContext context, string sign)
        {
            string error = checkParam(new Dictionary<string, int> { { "appid", 0 } }, context, sign);
            if (!string.IsNullOrEmpty(error))
            {
                APIUtility.AjaxFail("0", error, HttpStatusCode.Forbidden, context);
                return;
            }
            string appid = context.Request["appid"];
            // Same MerchantNo join as the settings query, keeping materials that are not deleted,
            // are enabled and are marked for mall use, newest UpdateDate first.
            List<dynamic> result = new sms_materialService().GetDynamicList(ParamQuery.Instance()
               .Select("a.*")
               .From(" sms_material a left join sys_OrganizeAppSettings b on a.OrganizeCode=b.Organize ")
               .AndWhere("B.MerchantNo", appid)
               .AndWhere("A.Deleted", "0")
               .AndWhere("A.IsEnable","1")
               .AndWhere("A.IsMallUsed","1")
               .OrderBy(" A.UpdateDate desc"));
            // Pic is rewritten in place on each dynamic row, so the serialized list carries full
            // image paths; rows with an empty Pic are left unchanged.
            foreach (var item in result)
            {
                if (!string.IsNullOrEmpty(item.Pic))
                {
                    // Removes every "Upload" and prefixes the ProductImg base; with base B,
                    // "Upload/p/1.jpg" becomes B + "/p/1.jpg". Replace is case-sensitive, so a
                    // lowercase "upload" is kept.
                    item.Pic = ZConfig.GetOtherConfigString("ProductImg") + item.Pic.Replace("Upload", "");
                }

            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);

        }

        public void GetProductDetail(HttpContext context, string sign)
        {
            // MaterialCode is the one parameter named to checkParam; the emptiness test below
            // still runs and answers 404.
            string error = checkParam(new Dictionary<string, int> { { "MaterialCode", 0 } }, context, sign);
            if (!string.IsNullOrEmpty(error))
            {
                APIUtility.AjaxFail("0", error, HttpStatusCode.Forbidden, context);
                return;
            }
            string materialcode = context.Request["MaterialCode"];
            if (string.IsNullOrEmpty(materialcode))
            {
                APIUtility.AjaxFail("0", "产品编码不能为空", HttpStatusCode.NotFound, context);
                return;
            }
            // The lookup filters on MaterialCode alone, with no appid or organization condition,
            // unlike the list query.
            sms_material info = new sms_materialService().GetModel(ParamQuery.Instance().Select("*").AndWhere("MaterialCode", materialcode), true);
            if (info == null)
            {
                APIUtility.AjaxFail("0", "产品不存在", HttpStatusCode.NotFound, context);
                return;
            }
            if (!string.IsNullOrEmpty(info.Pic))
            {
                info.Pic = ZConfig.GetOtherConfigString("ProductImg") + info.Pic.Replace("Upload", "");
            }
            // Introduce is handled differently from Pic: each lowercase "/upload" inside the text
            // is replaced by the base. For example, src="/upload/a.png" becomes src=B + "/a.png".
            if (!string.IsNullOrEmpty(info.Introduce))
            {
                info.Introduce = info.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(info), "操作成功", context);

        }
       

        public void ImportDeviceRenewReminder(HttpContext context)
        {
            int result = 0;
            string json = getJson(context);

            // Parsing, the JObject cast and the log insert all happen before the try block, so
            // exceptions from them are not turned into the code-0 reply below.
            dynamic rss = (JObject)JsonConvert.DeserializeObject(json);

            sms_IOT_DeviceRenewReminderService Service = new sms_IOT_DeviceRenewReminderService();

            // data is the token under the top-level "data" key; the whole token is handed on to
            // the service unchanged.
            dynamic data = rss["data"];

            // Stores the received payload in app_error_log under this method's name, with an empty
            // errorlevel, before the service is called, so each call that gets this far leaves a
            // row.
            new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "ImportDeviceRenewReminder").Column("errortime", DateTime.Now).Column("errorlevel", "").Column("errormessage", data.ToString()));

           
            // Only the service call and the reply are guarded; a thrown exception is answered with
            // code "0" and the exception message.
            try
            {
                result = Service.ResetDeviceRenewReminder( data);
                // Only a return of exactly 1 counts as success; 0 or any other value gives code
                // "0" with the failure message.
                if(result==1)
                {
        
                    APIUtility.AjaxSuccess("1", "操作成功!", context);
                }
                else
                {
                    APIUtility.AjaxSuccess("0", "操作失败!", context);
                }

            }
            catch (Exception ex)
            {
                APIUtility.AjaxSuccess("0",ex.Message.ToString(), context);
            }

        }


        /// <summary>
        /// Follows the same parse, log, call and reply steps as ImportDeviceRenewReminder, calling
        /// the filter-replacement reset on the same service class.
        /// </summary>
        public void ImportFilterReplaceReminder(HttpContext context)
        {
            int result = 0;
            string json = getJson(context);

            dynamic rss = (JObject)JsonConvert.DeserializeObject(json);

            sms_IOT_DeviceRenewReminderService Service = new sms_IOT_DeviceRenewReminderService();

            dynamic data = rss["data"];

            // The log row is tagged ImportFilterReplaceReminder, so the stored payloads can be
            // told apart by endpoint.
            new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "ImportFilterReplaceReminder").Column("errortime", DateTime.Now).Column("errorlevel", "").Column("errormessage", data.ToString()));


            try
            {
                // The same rule applies here: a return of 1 maps to code "1", and any other value
                // maps to code "0".
                result = Service.ResetFilterReplaceReminder(data);
                if (result == 1)
                {

                    APIUtility.AjaxSuccess("1", "操作成功!", context);
                }
                else
                {
                    APIUtility.AjaxSuccess("0", "操作失败!", context);
                }

            }
            catch (Exception ex)
            {
                APIUtility.AjaxSuccess("0", ex.Message.ToString(), context);
            }

        }


        /// <summary>
        /// Alarm import uses the same steps and service class; only the reset method and the log
        /// tag differ.
        /// </summary>
        public void ImportDeviceAlarms(HttpContext context)
        {
            int result = 0;
            string json = getJson(context);

            dynamic rss = (JObject)JsonConvert.DeserializeObject(json);

            sms_IOT_DeviceRenewReminderService Service = new sms_IOT_DeviceRenewReminderService();

            dynamic data = rss["data"];

            // The payload is logged under ImportDeviceAlarms before ResetDeviceAlarms runs.
            new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "ImportDeviceAlarms").Column("errortime", DateTime.Now).Column("errorlevel", "").Column("errormessage", data.ToString()));


            try
            {
                result = Service.ResetDeviceAlarms(data);
                if (result == 1)
                {

                    APIUtility.AjaxSuccess("1", "操作成功!", context);
                }
                else
                {
                    APIUtility.AjaxSuccess("0", "操作失败!", context);
                }

            }
            catch (Exception ex)
            {
                // An exception from ResetDeviceAlarms is reported through AjaxSuccess with code
                // "0" and its message, like the other imports.
                APIUtility.AjaxSuccess("0", ex.Message.ToString(), context);
            }

        }



        /// <summary>
        /// Alarm report import repeats the same steps with ResetDeviceAlarmReport on the same
        /// service class.
        /// </summary>
        public void ImportDeviceAlarmReport(HttpContext context)
        {
            int result = 0;
            string json = getJson(context);

            dynamic rss = (JObject)JsonConvert.DeserializeObject(json);

            sms_IOT_DeviceRenewReminderService Service = new sms_IOT_DeviceRenewReminderService();

            dynamic data = rss["data"];

            // The payload is logged under ImportDeviceAlarmReport before the service call.
            new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "ImportDeviceAlarmReport").Column("errortime", DateTime.Now).Column("errorlevel", "").Column("errormessage", data.ToString()));


            try
            {
                // A return of exactly 1 gives code "1"; anything else, including a thrown
                // exception, gives code "0".
                result = Service.ResetDeviceAlarmReport(data);
                if (result == 1)
                {

                    APIUtility.AjaxSuccess("1", "操作成功!", context);
                }
                else
                {
                    APIUtility.AjaxSuccess("0", "操作失败!", context);
                }

            }
            catch (Exception ex)
            {
                APIUtility.AjaxSuccess("0", ex.Message.ToString(), context);
            }

        }

    }


}
