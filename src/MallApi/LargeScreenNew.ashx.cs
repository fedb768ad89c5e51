/*
 * Serves the JSON data behind a large-screen dashboard, one GET action per request. HandleHttpGET,
 * the MallBaseHandler hook this class overrides, gets an action key and uses a switch to call the
 * public method of the same name. Most of those methods read one request value, pass it to a newly
 * created StatisticalReportService, serialize the result with JsonAllStringConvert and reply
 * through APIUtility.AjaxSuccess. A few get their data elsewhere: site settings, organization
 * attributes, ZConfig key/value storage, or a worker settlement query that builds its own JSON
 * envelope. The class has no fields, so requests share no state through it.
 */
using System.Web;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// Every action method has the signature (HttpContext, string). This lets the switch call them
    /// all the same way. A new endpoint needs a method and a matching case.
    /// </summary>
    public class LargeScreenNew : MallBaseHandler
    {

        /// <summary>
        /// Writes a fixed plain-text body and calls none of the dashboard methods. The data
        /// endpoints are reached only through HandleHttpGET's switch.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");
        }
        /// <summary>
        /// A C# switch on a string compares exactly and is case-sensitive, so "getmapdata" would
        /// fall to the default branch. Each case name is the same as its method name, which keeps
        /// the routing easy to follow. SetScreenConfig is the one key here that writes stored state
        /// rather than only reading it.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "GetWebStatic":
                    GetWebStatic(context, sign);
                    break;  
                case "GetConsumerCount":
                    GetConsumerCount(context, sign);
                    break;
                case "GetWorkOrderList":
                    GetWorkOrderList(context, sign);
                    break;
                case "GetEventOrder":
                    GetEventOrder(context, sign);
                    break;
                case "GetWorkerRank":
                    GetWorkerRank(context, sign);
                    break;
                case "GetSalerRank":
                    GetSalerRank(context, sign);
                    break;
                case "GetMapData":
                    GetMapData(context, sign);
                    break;
                case "GetMonthFinishCount":
                    GetMonthFinishCount(context, sign);
                    break;
                case "GetWorkOrderTypeData":
                    GetWorkOrderTypeData(context, sign);
                    break;
                case "GetWorkOrderAreaData":
                    GetWorkOrderAreaData(context, sign);
                    break;
                case "GetOnlineData":
                    GetOnlineData(context, sign);
                    break;
                case "GetAttributeSelect":
                    GetAttributeSelect(context, sign);
                    break;
                case "GetSaleTotal":
                    GetSaleTotal(context, sign);
                    break;
                case "GetSaleRank":
                    GetSaleRank(context, sign);
                    break;
                case "GetMonthSaleList":
                    GetMonthSaleList(context, sign);
                    break;
                case "GetSaleType":
                    GetSaleType(context, sign);
                    break;
                case "GetOrderTotal":
                    GetOrderTotal(context, sign);
                    break;
                case "GetOrderRank":
                    GetOrderRank(context, sign);
                    break;
                case "GetInfoFrom":
                    GetInfoFrom(context, sign);
                    break;
                case "GetOrderEvaluation":
                    GetOrderEvaluation(context, sign);
                    break;
                case "GetConsumerDistribution":
                    GetConsumerDistribution(context, sign);
                    break;
                case "GetConsumerTotal":
                    GetConsumerTotal(context, sign);
                    break;
                case "GetAssets":
                    GetAssets(context, sign);
                    break;
                case "GetMaintainAssets":
                    GetMaintainAssets(context, sign);
                    break;
                case "GetAreaAssets":
                    GetAreaAssets(context, sign);
                    break;
                case "GetScreenConfig":
                    GetScreenConfig(context, sign);
                    break;
                case "SetScreenConfig":
                    SetScreenConfig(context, sign);
                    break;
                case "GetSalerProgress":
                    GetSalerProgress(context, sign);
                    break;
                case "GetWorkOrderArea":
                    GetWorkOrderArea(context, sign);
                    break;
                case "GetOrderCount":
                    GetOrderCount(context, sign);
                    break;
                case "GetWorkerFeeCount":
                    GetWorkerFeeCount(context, sign);
                    break;
                default:
                    // An unknown or missing key gets HTTP 501 with code "0" and no data. Here
                    // return has the same effect as break, since nothing follows the switch.
                    Bralera.Utils.APIUtility.AjaxFail("0", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented, context);
                    return;
            }
        }
        /// <summary>
        /// Unlike the other actions, this one reads four request values and writes its response by
        /// hand instead of calling AjaxSuccess. ASP.NET's request indexer returns null for an
        /// absent key, so any missing value reaches the service as null.
        /// </summary>
        public void GetWorkerFeeCount(HttpContext context, string sign)
        {            
            string workercode = context.Request["workercode"];
            string DateSelect = context.Request["DateSelect"];
            string DateMonth = context.Request["DateMonth"];
            string IsSettlement = context.Request["IsSettlement"];
            // The arguments are passed in a different order than they are read: DateSelect,
            // DateMonth, workercode, IsSettlement. Keep this order in line with the service's
            // parameter order, because all four are strings and a swap would still compile.
            List<object> list = new StatisticalReportService().GetWorkerSettlement(DateSelect, DateMonth, workercode, IsSettlement);
            // The envelope is written by hand as data, info, count and code 0. count is taken from
            // list.Count, so a service result with 3 rows gives "count":3. This line needs the
            // service to return a list rather than null.
            string retu = "{\"data\":" + Bralera.Utils.JsonAllStringConvert.SerializeObject(list) + ",\"info\":\"操作成功\",\"count\":" + list.Count.ToString() + ",\"code\":0}";
            // Although the body is JSON, the content type is plain text. A client must parse the
            // body itself and cannot rely on the header.
            context.Response.ContentType = "text/plain";
            context.Response.Write(retu);
        }
        public void GetWebStatic(HttpContext context, string sign)
        {
            // The anonymous object copies only four fields, so no other site setting is serialized
            // into the response.
            SiteSettings model = SettingsManager.GetMasterSettings(false);
            var info = new
            {
                webname = model.webname,
                webcompany = model.webcompany,
                webcopyright = model.webcopyright,
                webloginlogo = model.webloginlogo
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(info), "操作成功", context);
        }
        public void GetConsumerCount(HttpContext context, string sign)
        {
            // The type value is passed through unchecked. Its accepted values and its meaning are
            // up to each StatisticalReportService method. Most of the actions below use this same
            // read, query, serialize, reply sequence.
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetConsumerCount(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetOrderCount(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // Same pattern as GetConsumerCount, but for order counts.
            var list = new StatisticalReportService().GetOrderCount(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        public void GetEventOrder(HttpContext context, string sign)
        {
            // This is the only StatisticalReportService action that takes no request value, so the
            // same result is returned whatever is sent.
            var list = new StatisticalReportService().GetEventOrder();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        public void GetWorkOrderList(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // Each action creates a new service instance, so no cached service object is shared
            // between calls.
            var list = new StatisticalReportService().GetWorkOrderList(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetWorkerRank(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The ranking order comes entirely from the service; this method does not sort or trim
            // the list.
            var list = new StatisticalReportService().GetWorkerRank(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        public void GetSalerRank(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetSalerRank(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        
        public void GetMapData(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The map data is serialized exactly as returned and is not reshaped here for the
            // front end.
            var list = new StatisticalReportService().GetMapData(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        public void GetMonthFinishCount(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The monthly grouping is defined by the service for the given type; this handler adds
            // no date logic.
            var list = new StatisticalReportService().GetMonthFinishCount(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        public void GetWorkOrderTypeData(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetWorkOrderTypeData(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetWorkOrderAreaData(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // GetWorkOrderAreaData and GetWorkOrderArea below call two separate service methods.
            // Changing one does not change the other.
            var list = new StatisticalReportService().GetWorkOrderAreaData(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetWorkOrderArea(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetWorkOrderArea(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetOnlineData(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The result is handled the same way as in the other actions, whatever its runtime
            // type.
            var  list = new StatisticalReportService().GetOnlineData(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetAttributeSelect(HttpContext context, string sign)
        {
            // Reads the organization code inline and queries sys_organizeService instead of the
            // statistics service. A missing code is passed on as null.
            List<object> list=new sys_organizeService().GetInstitutionalAttributesSelect(context.Request["code"]);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetSaleTotal(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The sales actions in this group each take the same type value, and each one forwards
            // it to its own service method.
            var list = new StatisticalReportService().GetSaleTotal(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetSaleRank(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetSaleRank(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetMonthSaleList(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetMonthSaleList(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetSaleType(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetSaleType(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetOrderRank(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetOrderRank(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetOrderTotal(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // Order totals follow the same single-parameter pattern. Only the service method
            // changes.
            var list = new StatisticalReportService().GetOrderTotal(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetInfoFrom(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The info-source breakdown is another pass-through keyed by type.
            var list = new StatisticalReportService().GetInfoFrom(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetOrderEvaluation(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // Evaluation statistics are passed through as well, with no change made here.
            var list = new StatisticalReportService().GetOrderEvaluation(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetMaintainAssets(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The asset actions differ only in which StatisticalReportService method they call.
            var list = new StatisticalReportService().GetMaintainAssets(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetAssets(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetAssets(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetConsumerTotal(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // Consumer totals are passed through as the service returns them.
            var list = new StatisticalReportService().GetConsumerTotal(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetAreaAssets(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetAreaAssets(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetConsumerDistribution(HttpContext context, string sign)
        {
            string type = context.Request["type"];
            // The distribution data is serialized exactly as returned.
            var list = new StatisticalReportService().GetConsumerDistribution(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void GetScreenConfig(HttpContext context, string sign)
        {
            string config = context.Request["config"];
            // The config value is read as a string and then given to SerializeObject. The payload
            // is therefore the serialized form of that string, not a parsed object, and the client
            // must decode it a second time if it holds structured data.
            string list = ZConfig.GetConfigString(config);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        public void SetScreenConfig(HttpContext context, string sign)
        {
            // set holds the value to store and config holds the key. Both are read from the
            // request and passed to ZConfig.SetConfig as they are.
            string setValue = context.Request["set"];
            string config = context.Request["config"];
            ZConfig.SetConfig(config, setValue);
            // The reply is the fixed serialized value "1" and does not read back what was stored.
            // If SetConfig throws, this line is never reached and no success reply is sent.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject("1"), "操作成功", context);
        }
        public void GetSalerProgress(HttpContext context, string sign) {
            // Sales progress is fetched the same way as the other statistics actions.
            string type = context.Request["type"];
            var list = new StatisticalReportService().GetSalerProgress(type);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for later requests, so
        /// each request gets a new object.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }



    }
}
