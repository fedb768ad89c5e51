/*
 * Serves agent mini-program requests: it lists materials held in a parent organization's warehouse
 * along with the buying price set for an agent level, builds an organization's referral QR code,
 * and reads or counts messages addressed to the caller's organization. Each method reads its
 * inputs from the HttpContext request, queries data through service classes using ParamQuery or
 * ParamUpdate builders, and writes its reply through APIUtility. The two message methods first
 * find the caller's organization from the enabled user whose UserCode matches the worker code.
 * They then use that organization as the ConsumerID filter on every message query.
 */
using System;

using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.Net;
using Bralera.Web.Areas.Sms.Models;
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 获取代理商销售库存
        /// </summary>
        /// <param name="context"></param>
        public void GetAgentStone(HttpContext context)
        {
            // UpOrganizeCode names the parent organization whose mapped warehouse supplies the
            // stock, and level selects the agent standard row by OrganizeLevel.
            var upOrganizeCode = context.Request["UpOrganizeCode"];
            var level= context.Request["level"];
            //获取上级仓库信息
            var upwarehouse = new sys_warehouseService().GetModel(ParamQuery.Instance()
                .Select(@" C.*").From(@"sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B 
on A.WarehouseCode=B.WarehouseCode INNER JOIN sys_warehouse C on 
A.WarehouseCode=C.WarehouseCode")
                .AndWhere("B.OrganizeCode",upOrganizeCode),true) ?? new sys_warehouse();
            // A null lookup is replaced by an empty sys_warehouse, so an organization with no
            // warehouse mapping shows up here as an empty WarehouseCode and is rejected before any
            // stock query runs.
            if (string.IsNullOrEmpty(upwarehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "上级申领仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            //获取代理商级别对应的库存标准
            var standardModel = new sms_AgentStandardService().GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("OrganizeLevel",level),true);
            var code = context.Request["Type"] ?? "";//物料类型
            var UsedBrand = context.Request["UsedBrand"] ?? "";//品牌型号
            var Name = context.Request["Name"] ?? "";//物料名称
            // When CheckNum gives 0, the page number falls back to 1 and the page size to 20. For
            // example, no PageNum with PageSize "50" gives page 1 of 50 rows.
            var pagenum = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);
            var pagesize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);

            // The stock query gets the whole parent warehouse model and the GUID of the level's
            // standard, so the rows depend on both the warehouse and the agent level.
            var dt = new sms_materialService().GetMaterialStone(upwarehouse, standardModel.GUID, UsedBrand,Name,pagenum, pagesize);
            // The rows and the level's BuyingPrice are returned together in one anonymous object.
            object datamodel = new { dt, 
                Price =standardModel.BuyingPrice//获取代理商级别配置的采购价格
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(datamodel), "操作成功", context);
        }

        /// <summary>
        /// 获取代理商二维码
        /// </summary>
        /// <param name="context"></param>
        public void GetAgentCode(HttpContext context)
        {
            var organizecode = context.Request["organizecode"];//组织机构编号
            var organizelevel= context.Request["organizelevel"];//组织机构级别编号
            var qrcodepic = "";
            var appid = context.Request["APPID"];
            var secret = "";
            // APPID is matched against MerchantNo in the organization app settings. When a row is
            // found, its MerchantSecretKey picks which mini-program instance creates the code.
            var organizemodel= new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance()
                .AndWhere("MerchantNo", appid), true);
            dynamic model = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select(@"OrganizeID,OrganizeCode,OrganizeName,OrganizeLevel as myLevel,PointManageMan,RecommandOrganize as tuiLevel,OfficeAddressPic as QRCodePic").AndWhere("OrganizeCode", organizecode),true);
            if (organizemodel != null)
            {
                secret = organizemodel.MerchantSecretKey;
                var wxapp= APIUtility.GetAgentAppInstance(appid,secret);
                int organizeId = model.OrganizeID;
                // The scene string joins the requested level and the organization's ID as a
                // referrer code. For example, level 2 and ID 15 give "level=2@tjcode=15", and the
                // code opens pages/apply/index.
                var bitMap = wxapp.GetWXACodeUnlimited($"pages/apply/index", $"level="+organizelevel+"@tjcode="+ organizeId.ToString());
                qrcodepic = UploadHelper.MicroSoftQRImage(organizecode, organizelevel, bitMap);
            }
            // If no settings row matched, or its secret was empty, the default instance creates
            // the same code, replacing any image produced above.
            if (string.IsNullOrEmpty(secret))
            {
                var wxapp = APIUtility.GetAgentAppInstance();
                int tjcode = model.OrganizeID;
                var bitMap=wxapp.GetWXACodeUnlimited($"pages/apply/index",$"level="+ organizelevel+"@tjcode="+tjcode.ToString());
                qrcodepic = UploadHelper.MicroSoftQRImage(organizecode, organizelevel,bitMap);
            }
            // tuiLevel is overwritten with the NetPointLevel code looked up for the requested
            // level, replacing the RecommandOrganize value that was selected.
            if (!string.IsNullOrEmpty(organizelevel))
            {
                //更新用户当前级别的推荐级别
                var tuiLevel = new sys_codeService().GetCodeByValueImport(organizelevel, "NetPointLevel");
                model.tuiLevel = tuiLevel;
            }

            // The configured ImagePath prefix is joined to the stored image name. QRCodePic is
            // replaced only when the organization has a level; otherwise it keeps the
            // OfficeAddressPic column value.
            var path = ZConfig.GetOtherConfigString("ImagePath");
            string mylevel = model.myLevel;
            if (!string.IsNullOrEmpty(mylevel))
            {
                string applyTuiLevel = new sys_codeService().GetCodeByValueImport(model.myLevel, "NetPointLevel");
                model.myLevel = applyTuiLevel;
                model.QRCodePic = path + qrcodepic;
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
        }
        /// <summary>
        /// 获取代理商小程序消息详情
        /// </summary>
        /// <param name="user"></param> 
        /// <param name="context"></param>
        public void GetAgentMessageDetail(SecureWorker user,HttpContext context)
        {
            var orgModel = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable",1),true);
            if (orgModel != null && !string.IsNullOrEmpty(orgModel.OrganizeCode))
            {
                var id = context.Request["ID"];
                if (!string.IsNullOrEmpty(id))
                {
                    // The message is looked up by both ID and the caller's ConsumerID, so another
                    // organization's message is not returned.
                    var model = new sys_WebMessageService().GetModel(ParamQuery.Instance().Select("*").AndWhere("ID",id)
                        .AndWhere("ConsumerID",orgModel.OrganizeCode),true);
                    // The message is marked as read and stamped with the current time and the
                    // reader's code. The model was loaded before this update, so the returned
                    // HasCheck shows the state before this call.
                    new sys_WebMessageService().Update(ParamUpdate.Instance()
                        .Column("HasCheck","1")
                        .Column("CheckDate", DateTime.Now)
                        .Column("CheckPerson", user.WorkerCode)
                        .AndWhere("ID",id)
                        .AndWhere("ConsumerID",orgModel.OrganizeCode));
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "无法找到消息信息!", HttpStatusCode.MethodNotAllowed, context);
                }
            }
        }

        /// <summary>
        /// 获取代理商小程序消息条数
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetAgentMessageCount(SecureWorker user, HttpContext context)
        {
            var orgModel = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (orgModel != null && !string.IsNullOrEmpty(orgModel.OrganizeCode))
            {
                // Only unread messages for the caller's organization are counted, meaning rows
                // whose HasCheck is "0".
                int count = new sys_WebMessageService().GetField<int>(ParamQuery.Instance().Select("Count(*)")
                    .AndWhere("HasCheck","0")
                    .AndWhere("ConsumerID",orgModel.OrganizeCode));
                APIUtility.AjaxSuccess("" + count + "", "获取成功", context);
            }
            else
            {
                // A caller with no enabled user or no organization gets a count of 0 as a success,
                // not a failure.
                APIUtility.AjaxSuccess("0","获取成功",context);
            }
        }
    }
}
