/*
 * Handles two worker API actions: saving a memo and returning a money limit. AddWorkerMemo reads
 * memo fields from the request and splits an optional slash-separated area into province, city,
 * district and zone names. It looks up codes for those names online. It then updates the caller's
 * existing memo when MemoID is given, or inserts a new one with a generated key.
 * GetLessMoneyLimited passes the worker code to a service and writes the serialized result back.
 * Both methods write their response through APIUtility on the supplied context.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Models;
using Bralera.Utils;

using Bralera.Core;


namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    ///   WebAPI 全体成员常用的 GET方法 POST方法 都从这里继承 
    /// </summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// Saves a memo for the calling worker and responds with either an update confirmation or
        /// the new memo ID.
        /// </summary>
        protected void AddWorkerMemo(SecureWorker user, HttpContext context)
        {
            // An empty or missing MemoID selects the insert path, and any other value updates the
            // matching memo.
            string memoid = context.Request["MemoID"];
            string name = context.Request["Name"];
            // Missing optional fields default to an empty string, while Name, IsTop, RemindTime
            // and Tags stay null when absent.
            string mobile = context.Request["Mobile"] ?? "";
            string tel = context.Request["Tel"] ?? "";
            string infosource = context.Request["InfoSource"] ?? "";
            string devicemodel = context.Request["DeviceModel"] ?? "";
            string memopicture = context.Request["MemoPicture"] ?? "";
            string remark = context.Request["Remark"] ?? "";
            string istop = context.Request["IsTop"];
            string remindtime = context.Request["RemindTime"];
            string Area = context.Request["area"] ?? "";
            string address = context.Request["Address"] ?? "";
            string tags = context.Request["Tags"];

            // Stays null unless Area is non-empty and the online lookup returns a result, and in
            // that case every code field remains an empty string.
            dynamic addressInfoMarge = null;
            //地址转换
            string provinceCode = "";
            string cityCode = "";
            string districtCode = "";
            string townCode = "";
            string provinceName = "";
            string cityName = "";
            string townName = "";
            string zoneName = "";
            if (!string.IsNullOrEmpty(Area))
            {
                // For example, "A/B/C" gives provinceName "A", cityName "B" and townName "C",
                // while zoneName stays empty, and segments beyond the fourth are ignored.
                var addressResult = Area.Trim().Split(new char[] { '/' });
                provinceName = addressResult[0];
                if (addressResult.Length > 1)
                    cityName = addressResult[1];
                if (addressResult.Length > 2)
                    townName = addressResult[2];
                if (addressResult.Length > 3)
                    zoneName = addressResult[3];
                // The keys name the levels passed to the address service, and townName is sent
                // under the "district" key.
                Dictionary<string, string> adressPara = new Dictionary<string, string>();
                adressPara.Add("province", provinceName);
                adressPara.Add("city", cityName);
                adressPara.Add("district", townName);
                adressPara.Add("Zone", zoneName);
                var address_serv = new sys_addressCodeService();
                addressInfoMarge = address_serv.GetAddressOnline(null, adressPara);

                if (addressInfoMarge != null)
                {
                    // Codes are read from the dynamic result, where Town fills districtCode and
                    // Zone fills townCode, with a null Zone producing an empty string.
                    provinceCode = addressInfoMarge.Province.ToString();
                    cityCode = addressInfoMarge.City.ToString();
                    districtCode = addressInfoMarge.Town.ToString();
                    townCode = addressInfoMarge.Zone == null ? "" : addressInfoMarge.Zone.ToString();
                }
            }

            if (!string.IsNullOrEmpty(memoid))
            {
                // The update matches on both MemoID and WorkerCode, so only a memo owned by the
                // calling worker is changed, and it also resets IsSend and deleted to 0.
                new sms_WorkerMemoService().Update(ParamUpdate.Instance()
                    .Column("Name", name)
                    .Column("Mobile", mobile)
                    .Column("tel", tel)
                    .Column("InfoSource", infosource)
                    .Column("DeviceModel", devicemodel)
                    .Column("MemoPicture", memopicture)
                    .Column("Remark", remark)
                    .Column("IsTop", istop)
                    .Column("RemindTime", remindtime)
                    .Column("Address", address)
                    .Column("Tags", tags)
                    .Column("RemindTime", remindtime)
                    .Column("Province", provinceCode)
                    .Column("City", cityCode)
                    .Column("Town", districtCode)
                    .Column("Zone", townCode)
                    .Column("ProvinceName", provinceName)
                    .Column("CityName", cityName)
                    .Column("TownName", townName)
                    .Column("ZoneName", zoneName)
                    .Column("IsSend", 0)
                    .Column("DetailAddress", provinceName+ cityName+ townName  + zoneName + address)
                    .Column("deleted", 0)
                    .AndWhere("MemoID", memoid)
                    .AndWhere("WorkerCode", user.WorkerCode)
                    );
                APIUtility.AjaxSuccess("1", "修改成功", context);
            }
            else
            {
                    // Generates the new key through the service from the prefix "WM" and the date
                    // pattern "yymmdd", checked against the MemoID column of sms_WorkerMemo.
                    memoid = new sms_WorkerMemoService().StoreKeyWithType(null, "WM", "yymmdd", 5, "sms_WorkerMemo", "MemoID"); ;
                    // New memos also store the caller's WorkerCode and a status of 0, and
                    // DetailAddress joins the area names and free-text address with no separators.
                    new sms_WorkerMemoService().Insert(ParamInsert.Instance()
                    .Column("MemoID", memoid)
                    .Column("Name", name)
                    .Column("Mobile", mobile)
                    .Column("tel", tel)
                    .Column("InfoSource", infosource)
                    .Column("DeviceModel", devicemodel)
                    .Column("MemoPicture", memopicture)
                    .Column("Remark", remark)
                    .Column("IsTop", istop)
                    .Column("RemindTime", remindtime)
                    .Column("Address", address)
                    .Column("Tags", tags)
                    .Column("RemindTime", remindtime)
                    .Column("Province", provinceCode)
                    .Column("City", cityCode)
                    .Column("Town", districtCode)
                    .Column("Zone", townCode)
                    .Column("WorkerCode", user.WorkerCode)
                    .Column("ProvinceName", provinceName)
                    .Column("CityName", cityName)
                    .Column("TownName", townName)
                    .Column("ZoneName", zoneName)
                    .Column("IsSend", 0)
                    .Column("DetailAddress", provinceName + cityName + townName + zoneName + address)
                    .Column("deleted", 0)
                    .Column("status", 0));
                // Returns the generated MemoID so the client can send it back later to update this
                // memo.
                APIUtility.AjaxSuccessMsg(memoid, "添加成功", context);
            }

        }
 
   
        /// <summary>
        /// 获取忘记多少钱，以至于不能再转账了
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetLessMoneyLimited(SecureWorker user, HttpContext context)
        {
            // The lookup is scoped to the calling worker's code.
            var r = new sms_UsedAmoutService().GetLessMoneyLimited(user.WorkerCode);
            // The service result is serialized with JsonAllStringConvert before being sent as the
            // success payload.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(r), "操作成功", context);
        }

    }
}
