/*
 * Implements mall API actions on the partial WorkOrderHandler. Each action reads request
 * parameters, queries or inserts through a freshly created service object, and writes a JSON reply
 * through APIUtility. The address picker, fee and business-explain actions are plain lookups
 * serialized with JsonAllStringConvert. GetConsumerDemand first resolves an organize code, then
 * stores a demand unless a matching one already exists. The worker lookup turns stored image paths
 * into URLs under the configured ProductImg prefix.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        protected void GetMuiPickerAddress(HttpContext context)
        {
            var service = new sys_addressCodeService();
            var model = service.GetMuiPickerAddress();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
        }
        protected void GetMuiPickerAddressToFujian(HttpContext context)
        {
            var service = new sys_addressCodeService();
            var model = service.GetMuiPickerAddressToFujian();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
        }
        protected void GetMaintainFees(HttpContext context)
        {
            var service = new sms_productService();
            var model = service.GetMaintainFees();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
        }
        protected void GetBusinessExplain(HttpContext context)
        {
            var value = context.Request["value"];

            // Only the text column is selected, from the row whose value matches the request and
            // whose CodeType is BusinessExplain, and that string alone is serialized into the
            // reply.
            var ps = ParamQuery.Instance().Select("text").AndWhere("value", value)
                .AndWhere("CodeType", "BusinessExplain");
            var service = new sys_codeService();
            var model = service.GetDynamic(ps, true);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model.text), "操作成功", context);
        }
        protected void GetConsumerDemand(HttpContext context)
        {
            var Name = context.Request["Name"];
            var Mobile = context.Request["Mobile"];
            var Area = context.Request["Area"];
            var DetailAddress = context.Request["DetailAddress"];
            var Demand = context.Request["Demand"];

            var AreaCode = context.Request["AreaCode"];
            // Defaulting to an empty string means a missing APPID skips the merchant settings
            // lookup, and AppOrganize stays empty.
            var APPID = context.Request["APPID"] ?? "";
            var AppOrganize = "";

            if (!string.IsNullOrEmpty(APPID))
            {
                // The settings row whose MerchantNo equals APPID supplies the organize code; if no
                // row is found, AppOrganize stays empty.
                var modelOrganizeAppSettings = new sys_OrganizeAppSettingsService().GetDynamic(
                    ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);

                if (modelOrganizeAppSettings!= null)
                {
                    AppOrganize = modelOrganizeAppSettings.Organize;
                }
            }

            string Province = "", ProvinceName = "", City = "", CityName = "", Town = "", TownName = "", Zone = "", ZoneName = "", Organize = "";

            if (!string.IsNullOrEmpty(AreaCode))
            {
                // AreaCode holds codes before '|' and names after it, each comma-separated as
                // province, city, town and an optional zone. For example, "p,c,t|P,C,T" gives
                // Province "p" and TownName "T", and Zone and ZoneName stay "" because each half
                // has only three parts.
                string[] code = AreaCode.Split('|');
                // Any other number of '|' parts leaves every area field empty, but the organize
                // lookup below still runs with those empty codes.
                if (code.Length == 2)
                {
                    string[] strProvince = code[0].Split(',');
                    string[] strZone = code[1].Split(',');

                    Province = strProvince[0];
                    ProvinceName = strZone[0];

                    City = strProvince[1];
                    CityName = strZone[1];

                    Town = strProvince[2];
                    TownName = strZone[2];

                    Zone = strProvince.Length > 3 ? strProvince[3] : "";
                    ZoneName = strZone.Length > 3 ? strZone[3] : "";
                }

                // The organize matched to the area codes supplies its UserCode; with no match,
                // Organize stays empty.
                dynamic modelOrganize = new sys_organizeService().GetOrganizeCodeByAddress(Province, City, Town, Zone);
                if (modelOrganize != null)
                {
                    Organize = modelOrganize.UserCode;
                }

            }
            
            // An organize found through APPID replaces the one derived from the area.
            if (!string.IsNullOrEmpty(AppOrganize))
            {
                Organize = AppOrganize;
            }

            // A stored demand with the same Mobile and Demand counts as a duplicate. The request
            // is then answered with "1", the same as a successful insert, and no new row is added.
            var modelD = new sms_ConsumerDemandService().GetModel(
                ParamQuery.Instance().AndWhere("Mobile", Mobile).AndWhere("Demand", Demand)
                , true);

            if (modelD != null && !string.IsNullOrEmpty(modelD.Mobile))
            {
                APIUtility.AjaxSuccess("1", "操作成功", context);
            }
            else
            {
                // Insert returns an int. A value above zero is reported as success; anything else
                // gets a failure reply with status NotAcceptable.
                int result =
                 new sms_ConsumerDemandService().Insert(
                 ParamInsert.Instance().Column("Name", Name)
                 .Column("Mobile", Mobile)
                 .Column("Area", Area)
                 .Column("DetailAddress", DetailAddress)
                 .Column("Province", Province)
                 .Column("ProvinceName", ProvinceName)
                 .Column("City", City)
                 .Column("CityName", CityName)
                 .Column("Town", Town)
                 .Column("TownName", TownName)
                 .Column("Zone", Zone)
                 .Column("ZoneName", ZoneName)
                 .Column("Organize", Organize)
                 .Column("Demand", Demand)
                .Column("CreateDate", DateTime.Now));
                if (result > 0)
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                else
                    APIUtility.AjaxFail("0", "操作失败!", System.Net.HttpStatusCode.NotAcceptable, context);
            }

        }
        protected void GetConsumerDemandList(HttpContext context)
        {
            var Mobile = context.Request["Mobile"];

            // Returns every demand stored for the mobile number, newest ID first.
            var list = new sms_ConsumerDemandService().GetDynamicList(
                ParamQuery.Instance().AndWhere("Mobile", Mobile).OrderBy(" ID desc"));

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        protected void GetWorkerByName(HttpContext context)
        {
            var Name = context.Request["Name"];

            // Matches the worker by exact WorkerName. When no worker matches, the null model is
            // still serialized and sent as a success.
            var model = new sms_workerService().GetModel(
                ParamQuery.Instance().AndWhere("WorkerName", Name), true);

            if (model != null && !string.IsNullOrEmpty(model.Pic))
            {
                // Removes the "../../Upload" part of the stored path and prefixes the ProductImg
                // setting. For example, "../../Upload/w/1.jpg" becomes that base followed by
                // "/w/1.jpg".
                model.Pic = ZConfig.GetOtherConfigString("ProductImg") + model.Pic.Replace("../../Upload", "");
            }

            if (model != null && !string.IsNullOrEmpty(model.HealthPic))
            {
                // HealthPic is rewritten the same way as Pic, and only when it is non-empty.
                model.HealthPic = ZConfig.GetOtherConfigString("ProductImg") + model.HealthPic.Replace("../../Upload", "");
            }


            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
        }
    }
}
