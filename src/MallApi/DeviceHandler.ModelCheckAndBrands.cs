/*
 * Serves mall API requests about devices: material details with an image URL and attached files, a
 * check that a brand and model pair exists, and two code lists. Each method reads its inputs from
 * the request and queries through the service classes. It then writes one reply through
 * APIUtility, with the data serialized as JSON or sent as a plain string. GetMaterialInfoAndVideo
 * tries two lookups in turn, and both feed the same reply step.
 */
using System.Collections.Generic;
using System.Web;

using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using System.Net;
namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 设备管理handler  设备管理要得最新产品图片
    /// </summary>
    public partial class DeviceHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        public void GetMaterialInfoAndVideo(HttpContext context, string sign)
        {
            var request = context.Request;
            sys_codeService code_service = new sys_codeService();
            // The same value is tried first as a material code and then, if that finds nothing, as
            // a device position code.
            string Position = request["position"].Trim();
            var dic = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("a.MaterialCode,a.MaterialName,a.Model,b.text as Brand,a.Pic")
                .From(@" sms_material a left join sys_code b on a.UsedBrand=b.code ")
                .AndWhere("a.Deleted", 0).AndWhere("a.IsEnable", 1).AndWhere("a.MaterialCode", Position), true);
            //获取物料详情
            if (dic != null)
            {
                // Stored image paths carry an "/Upload" prefix that is stripped before joining
                // with the configured ProductImg base, e.g. "/Upload/p/1.jpg" becomes base +
                // "/p/1.jpg". A null Pic is left as it is.
                if (dic.Pic != null) dic.Pic = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg") + (dic.Pic.Replace("/Upload", ""));
            }
            else
            {
                // The fallback reaches the material through the device record's ProductCode. The
                // brand text comes from the device record's Brand, not from the material's
                // UsedBrand.
                dic = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("b.MaterialCode,b.MaterialName,b.Model,d.text as Brand,b.Pic")
                   .From(@" sms_DeviceRecord A left join sms_material B on A.ProductCode = B.MaterialCode LEFT JOIN dbo.sys_code D ON A.Brand = D.Code ")
                   .AndWhere("b.Deleted", 0).AndWhere("b.IsEnable", 1).AndWhere("a.DevicePositionCode", Position), true);
                if (dic != null)
                {
                    // The image path is rewritten the same way as in the first lookup, so both
                    // paths return the same URL form.
                    if (dic.Pic != null) dic.Pic = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg") + (dic.Pic.Replace("/Upload", ""));
                }
            }
            if (dic != null)
            {
                //获取视频
                var list = new sms_ZLFilesEditService().GetDynamicList(ParamQuery.Instance().Select("FileName,FileUrl,ForeignFileUrl")
                                                                               .AndWhere("MaterialCode", dic.MaterialCode));
                var returnInfo = new { MaterialInfo = dic, MaterialVideo = list };
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(returnInfo), "操作成功", context);
            }
            else
            {
                // A miss still reports success but sends the string "1" instead of an object, so
                // callers must check the payload's type to tell a miss from a hit.
                APIUtility.AjaxSuccess("1", "操作成功", context);
            }

        }
        public void CheckDeviceModel(HttpContext context, string sign)
        {
            // The keys name the required request parameters. checkParam returns a non-empty
            // message when validation against them and the sign fails.
            Dictionary<string, int> dic = new Dictionary<string, int>();
            dic.Add("SKU", 1);
            dic.Add("BrandID", 1);
            dic.Add("NonceStr", 1);
            string paramValidateRet = this.checkParam(dic, context, sign);
            if (!string.IsNullOrEmpty(paramValidateRet))
            {
                // A failed check replies with NotAcceptable and returns before any database query.
                APIUtility.AjaxFail("0", paramValidateRet, HttpStatusCode.NotAcceptable, context);
                return;
            }
            var request = context.Request;
            sys_codeService code_service = new sys_codeService();
            string SKU = request["SKU"].Trim();//设备型号
            string BrandID = request["BrandID"].Trim();//品牌id
            // A match needs the brand ID, the model and EquipmentType "618" together. A known
            // model under another brand gives "false".
            var dic2 = new sms_materialService().GetModel(ParamQuery.Instance().AndWhere("UsedBrand", BrandID)
                .AndWhere("Model", SKU).AndWhere("EquipmentType", "618"), true);
            // Both outcomes are sent as success replies, and the answer is the string "true" or
            // "false" in the payload.
            if (dic2 != null)
            {
                APIUtility.AjaxSuccess("true", "操作成功", context);
            }
            else
            {
                APIUtility.AjaxSuccess("false", "操作成功", context);
            }

        }

        public void GetBrandList(HttpContext context, string sign)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            dic.Add("NonceStr", 1);
            var request = context.Request;
           // The brand list comes from the "UsedBrand" code type. This is the code type that
           // material rows use to reference their brand.
           var lstData=new sys_codeService().GetValueTextListByTypeNoPeiJianBrand("UsedBrand");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(lstData), "操作成功", context);
        }

        public void GetActiveMode(HttpContext context, string sign)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            dic.Add("NonceStr", 1);
            var request = context.Request;
            // Active modes are read from the "DeviceActiveMode" code type and returned as a
            // serialized list.
            var lstData = new sys_codeService().GetValueValueTextListByType("DeviceActiveMode");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(lstData), "操作成功", context);
        }
    }
}
