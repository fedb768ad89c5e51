/*
 * Answers mall API requests with device-model data read from the material table, written back as
 * JSON through APIUtility. Each public method reads its own request parameters, builds one or more
 * ParamQuery queries and serializes the rows with JsonAllStringConvert. Three methods first pass a
 * map of parameter names with the sign to checkParam and stop with a 406 failure when it returns a
 * message. GetAllDeviceModel and GetDeviceModelByModel query without that check. The methods keep
 * no shared state and can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 设备处理
    /// </summary>
    public partial class DeviceHandler: MallBaseHandler
    {
        /// <summary>
        /// 获取所有使用类型
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetDeviceModelByType(HttpContext context, string sign)
        {
            Dictionary<string, int> checkParams = new Dictionary<string, int>();
            checkParams.Add("BrandID", 1);
            checkParams.Add("NonceStr", 1);
            // checkParam gets the parameter map, the context and the sign; a non-empty return is
            // used as the error text, and the method returns at once.
            string strCheck = checkParam(checkParams, context, sign);
            if (!string.IsNullOrEmpty(strCheck))
            {
                APIUtility.AjaxFail("0", strCheck, HttpStatusCode.NotAcceptable, context);
                return;
            }
            HttpRequest req = context.Request;
            var syscodeSer = new sys_codeService();
            string brandId = req["BrandID"].Trim();
            var materialSer = new sms_materialService();
            // Doubling single quotes keeps the brand inside the quoted literal that is spliced
            // into the raw From text below; the later AndWhere calls use the untrimmed-escape
            // brandId directly.
            string safeBrandId = brandId.Replace("'", "''");
            // Outer query: sys_code rows whose Code is a non-empty UsedType of this brand's
            // materials, grouped so each used type appears once, sorted by Text.
            var List = new sms_materialService().GetDynamicList(
                    ParamQuery.Instance()
                        .Select($@"Code as UsedTypeCode,Text as UsedTypeName")
                        .From($@"dbo.sys_code where Code in (
select UsedType from sms_material where UsedBrand='{safeBrandId}' and EquipmentType='618' and UsedType is not null and UsedType!='' group by UsedType)")
                        .OrderBy("Text asc"))
                .Cast<dynamic>().ToList();
            List<object> list = new List<object>();
            // Runs one more query per used type, so three types mean four queries in all; each
            // result entry pairs a type with its distinct model and material-name pairs.
            foreach (var item in List)
            {
                // Inner filter: same brand, not deleted, mall use enabled, non-empty model via the
                // raw SQL condition passed with Cp.SQL, and the current UsedTypeCode.
                var modelList = materialSer.GetDynamicList(ParamQuery
                    .Instance().Select("model,MaterialName").AndWhere("UsedBrand", brandId)
                    .AndWhere("Deleted", "0")
                    .AndWhere("IsMallUsed", "1")
                    .AndWhere("EquipmentType", "618").AndWhere("124", "model is not null and model!=''", Cp.SQL)
                    .AndWhere("UsedType", item.UsedTypeCode.ToString())
                    .GroupBy("model,MaterialName"));
                list.Add(new
                {
                    UsedTypeCode = item.UsedTypeCode,
                    UsedTypeName = item.UsedTypeName,
                    modelList = modelList
                });
            }
            // When the brand has no matching used types, the loop never runs and an empty array is
            // returned.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        public void GetConsumerName(HttpContext context, string sign)
        {
            Dictionary<string, int> checkParams = new Dictionary<string, int>();
            checkParams.Add("Mobile", 1);
            checkParams.Add("NonceStr", 1);
            string strCheck = checkParam(checkParams, context, sign);
            if (!string.IsNullOrEmpty(strCheck))
            {
                APIUtility.AjaxFail("0", strCheck, HttpStatusCode.NotAcceptable, context);
                return;
            }
            HttpRequest req = context.Request;
            // Reads the Name column of the consumer matching the Mobile parameter; a null or empty
            // result is treated as not found.
            var name = new sms_ConsumerService()
                .GetField<string>(ParamQuery.Instance().Select("Name").AndWhere("Mobile", req["Mobile"]));
            if (string.IsNullOrEmpty(name))
            {
                APIUtility.AjaxFail("0", "用户信息不存在", HttpStatusCode.NotFound, context);
                return;
            }
            // The name is wrapped in double quotes so the payload is a JSON string literal rather
            // than an object.
            APIUtility.AjaxSuccess($@"""{name}""", "操作成功", context);
        }

        /// <summary>
        /// 获取所有机械型号
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetDeviceModel(HttpContext context, string sign)
        {
            Dictionary<string, int> checkParams = new Dictionary<string, int>();
            checkParams.Add("UsedType", 1);
            checkParams.Add("PageSize", 0);
            checkParams.Add("PageNum", 0);
            checkParams.Add("BrandID", 1);
            checkParams.Add("NonceStr", 1);
            string strCheck = checkParam(checkParams, context, sign);
            if (!string.IsNullOrEmpty(strCheck))
            {
                APIUtility.AjaxFail("0", strCheck, HttpStatusCode.NotAcceptable, context);
                return;
            }
            HttpRequest req = context.Request;
            var syscodeSer = new sys_codeService();
            // A CheckNum result of 0 falls back to a default: a missing or zero PageSize gives 10,
            // and PageNum gives 1.
            int pageSize = CheckNum(req["PageSize"]) == 0 ? 10 : CheckNum(req["PageSize"]);
            int pageNum = CheckNum(req["PageNum"]) == 0 ? 1 : CheckNum(req["PageNum"]);
            string userType = req["UsedType"].Trim();
            string brandId = req["BrandID"].Trim();
            var ObjList = new sms_materialService().GetDynamicListWithPaging(
                ParamQuery.Instance().Select("Model as label, UsedBrand as id,MaterialCode as code")
                    .AndWhere("IsEnable", 1)
                    .AndWhere("UsedBrand", brandId)
                    .AndWhere("UsedType", userType)
                    .AndWhere("EquipmentType", "618")
                    .OrderBy("Model asc").Paging(pageNum, pageSize)
                );
            // Only the rows member of the paged result is serialized.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ObjList.rows), "操作成功", context);
        }

        /// <summary>
        /// 获取全部设备型号
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetAllDeviceModel(HttpContext context, string sign)
        {
            Dictionary<string, int> checkParams = new Dictionary<string, int>();
            checkParams.Add("UsedType", 1);
            checkParams.Add("PageSize", 0);
            checkParams.Add("PageNum", 0);
            checkParams.Add("BrandID", 1);
            checkParams.Add("NonceStr", 1);
            HttpRequest req = context.Request;
            var syscodeSer = new sys_codeService();
            // appid is optional here; it is read without validation.
            string appid = req["appid"];
            var ObjList = new sms_materialService().GetDynamicList(
                ParamQuery.Instance().Select("Model as Text, MaterialCode as value,OrganizeCode")
                    .AndWhere("Deleted", 0)
                    .AndWhere("IsEnable", 1)
                    .AndWhere("EquipmentType", "618")
                    .OrderBy("Model asc")
            );
            // Looks up the organize settings whose MerchantNo equals appid.
            var myOrganize = new sys_OrganizeAppSettingsService().GetModel(
                ParamQuery.Instance().Select("*").AndWhere("MerchantNo", appid),true);
            
            // Filtering happens only when appid is given and a settings record with a non-empty
            // MerchantNo is found. Otherwise every enabled, undeleted material of the equipment
            // type is returned. The filter runs in memory after all rows are loaded.
            if (!string.IsNullOrEmpty(appid) && myOrganize != null && !string.IsNullOrEmpty(myOrganize.MerchantNo))
            {
                // Keeps rows whose OrganizeCode equals the settings' Organize value.
                ObjList = ObjList.Where(p => ((dynamic)p).OrganizeCode == myOrganize.Organize).ToList();
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ObjList), "操作成功", context);
        }
        /// <summary>
        /// 获取机械型号
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetDeviceModelByModel(HttpContext context, string sign)
        {
            HttpRequest req = context.Request;
            var syscodeSer = new sys_codeService();
            string modelText = req["Model"].Trim();
            // Quotes are doubled before the text is spliced into the LIKE pattern, so A'B becomes
            // the pattern %A''B%.
            string safeModelText = modelText.Replace("'", "''");
            var ObjList = new sms_materialService().GetDynamicList(
                ParamQuery.Instance().Select("distinct Model as Value, MaterialName+Model as Name")
                    .AndWhere("Deleted", 0)
                    .AndWhere("IsEnable", 1)
                    .AndWhere("Model", ("(Model like '%" + safeModelText + "%')"), Cp.SQL)
                    .AndWhere("EquipmentType", "618")
                    .OrderBy("Model asc")
            );
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ObjList), "操作成功", context);
        }
    }
}
