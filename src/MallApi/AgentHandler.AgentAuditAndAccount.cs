/*
 * Serves dealer endpoints: auditing a subordinate organization's application, summarizing the
 * caller's account and current-month commissions, and listing packages for a device. AuditAgent
 * and GetAgentAccount first map the calling worker to an enabled user's OrganizeCode. AuditAgent
 * then only acts on organizations whose UperOrganize is that code. It either marks the target
 * rejected or creates or updates its user and warehouse, depending on its level's standard and the
 * requested step. Each handler replies through APIUtility.AjaxSuccess or AjaxFail on the given
 * HttpContext. AuditAgent writes no response at all when the caller has no enabled user.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void AuditAgent(SecureWorker user, HttpContext context)
        {
            // Only OrganizeCode is selected, and no other field of userinfo is read afterwards.
            var userinfo = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (userinfo != null && !string.IsNullOrEmpty(userinfo.OrganizeCode))
            {
                // The caller's own organization, whose name and code are passed to the user
                // service as the upper organization of the audited dealer.
                var organize = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", userinfo.OrganizeCode), true);
                string parameter = getJson(context);
                // The body must contain auditorganizecode, step and ispass, because ToString is
                // called directly on each lookup.
                JObject json = (JObject)JsonConvert.DeserializeObject(parameter);
                var auditorganizecode = json["auditorganizecode"].ToString();
                var step = json["step"].ToString();
                var ispass = json["ispass"].ToString();
                var auditorganize = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", auditorganizecode), true);
                // Restricts auditing to direct subordinates: a caller in organization A may audit
                // only organizations whose UperOrganize is A.
                if (auditorganize == null || auditorganize.UperOrganize != userinfo.OrganizeCode)
                {
                    APIUtility.AjaxFail("0", "无法审核，该经销商不是你的下级!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                // Any ispass other than "0" is treated as approval. A rejection sets AuditState to
                // 4 with the current time and stops here.
                if (ispass == "0")
                {
                    new sys_organizeService().Update(ParamUpdate.Instance().Update("sys_organize")
                       .Column("AuditState", "4")
                       .Column("AuditDate", DateTime.Now)
                       .AndWhere("OrganizeCode", auditorganizecode));
                    APIUtility.AjaxSuccess("1", "拒绝审核成功", context);
                    return;
                }

                var level = auditorganize.OrganizeLevel;
                // The standard row is chosen by the audited organization's OrganizeLevel; if the
                // level has no row, the request fails below.
                var result = new sms_AgentStandardService().GetModel(ParamQuery.Instance().Select("*").AndWhere("OrganizeLevel", level), true);
                if (result != null)
                {
                    // Branches: zero or negative BuyingPrice with step 1 creates an enabled user;
                    // positive BuyingPrice with step 1 creates a disabled one; positive
                    // BuyingPrice with step 2 updates the user. Any other combination, such as
                    // price 0 with step 2, writes nothing yet still reports success.
                    if (result.BuyingPrice <= 0 && step == "1")
                    {
                        //1.创建账号,2.开通仓库店铺,3.经销商授权(一级代理商进货价为零)
                        var warehouseOrganizeMap = new sys_warehouseOrganizeMapService().GetModel(ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", userinfo.OrganizeCode), true);//获取当前用户的仓库
                        // The warehouse comes from the caller's organization mapping, not the
                        // dealer's. Without a mapping nothing is created, but success is still
                        // returned.
                        if (warehouseOrganizeMap != null)
                        {
                            var warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("*").AndWhere("WarehouseCode", warehouseOrganizeMap.WarehouseCode), true);
                            // The manager's phone number becomes both the login UserCode and the
                            // mobile number.
                            var useritem = new sys_user
                            {
                                UserCode = auditorganize.PointManageTel,
                                UserName = auditorganize.PointManageMan,
                                Description = "上级审核通过",
                                OrganizeCode = auditorganize.OrganizeCode,
                                IsEnable = true,
                                UserMobile = auditorganize.PointManageTel,
                                MicroOpenID = auditorganize.MicroOpenID
                            };
                            new sys_userService().InsertUserAndWarehouse(null, useritem, warehouse, auditorganize.OrganizeName, auditorganize.OrganizeCode, organize.OrganizeName, organize.OrganizeCode, result.RecommendPrize, true);

                        }
                    }
                    else if (result.BuyingPrice > 0 && step == "1")
                    {
                        //1.创建账号,2.开通仓库店铺,3.经销商授权
                        var warehouseOrganizeMap = new sys_warehouseOrganizeMapService().GetModel(ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", userinfo.OrganizeCode), true);//获取当前用户的仓库
                        if (warehouseOrganizeMap != null)
                        {
                            var warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("*").AndWhere("WarehouseCode", warehouseOrganizeMap.WarehouseCode), true);
                            // Same record as the free-entry branch, except IsEnable is false and
                            // the final argument to InsertUserAndWarehouse is false.
                            var useritem = new sys_user
                            {
                                UserCode = auditorganize.PointManageTel,
                                UserName = auditorganize.PointManageMan,
                                Description = "上级审核通过",
                                OrganizeCode = auditorganize.OrganizeCode,
                                IsEnable = false,
                                UserMobile = auditorganize.PointManageTel,
                                MicroOpenID = auditorganize.MicroOpenID
                            };
                            new sys_userService().InsertUserAndWarehouse(null, useritem, warehouse, auditorganize.OrganizeName, auditorganize.OrganizeCode, organize.OrganizeName, organize.OrganizeCode, result.RecommendPrize, false);
                        }
                    }
                    else if (result.BuyingPrice > 0 && step == "2")
                    {
                        //1.开通用户,2.开通仓库权限
                        var useritem = new sys_user
                        {
                            UserCode = auditorganize.PointManageTel,
                            MicroOpenID = auditorganize.MicroOpenID
                        };
                        new sys_userService().UpdateUserAndWarehouse(null, useritem, auditorganize.OrganizeCode, organize.OrganizeCode, organize.OrganizeName, result.RecommendPrize);
                    }
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
                else
                {

                    APIUtility.AjaxFail("0", "无法审核，经销商级别的设置信息无效!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                }
            }
        }
        public void GetAgentAccount(SecureWorker user, HttpContext context)
        {
            var userinfo = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (userinfo != null && !string.IsNullOrEmpty(userinfo.OrganizeCode))
            {
                // Account rows for the caller's organization, returned as dynamic objects under
                // the key "list".
                var models = new sms_AgentAccountService().GetDynamic(ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", userinfo.OrganizeCode), true);
                var list = new sms_AgentCommissionService().GetModelList(ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", userinfo.OrganizeCode)
                    .AndWhere("CreateDate", "datediff(month, CreateDate, getdate())=0", Cp.SQL));
                // Only audited (IsAudi) rows count. Sum over nullable fees returns 0 rather than
                // null when nothing matches, so .Value has a value even for an empty month.
                var saleAmount = list.Where(p => p.CommissionType == CommissionType.Sale && p.IsAudi).Sum(p => p.CommissionFee).Value;
                var instockAmount = list.Where(p => p.CommissionType == CommissionType.InStock && p.IsAudi).Sum(p => p.CommissionFee).Value;
                var recomandAmount = list.Where(p => p.CommissionType == CommissionType.Recomand && p.IsAudi).Sum(p => p.CommissionFee).Value;
                // The sale commission total is sent under the key "total", beside the in-stock and
                // recommendation totals.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { list = models, total = saleAmount, instockAmount = instockAmount, recomandAmount = recomandAmount }), "操作成功！", context);
            }
            else
                APIUtility.AjaxFail("0", "经销商账号不存在!", System.Net.HttpStatusCode.MethodNotAllowed, context);
        }
        /// <summary>
        /// Takes no SecureWorker; it reads brand and deviceno from the request query or form.
        /// </summary>
        public void GetCaoTanList(HttpContext context)
        {
            var brand = context.Request["brand"];
            var deviceno = context.Request["deviceno"];//设备号
            // The device record supplies the billing mode and product code that, with the
            // requested brand, select the package list.
            var model = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().Select("*").AndWhere("deviceno", deviceno), true);
            var billingMode = model.BillingMode;
            var productCode = model.ProductCode;
            var list = new sms_materialService().GetPackageList(brand, billingMode, productCode, null, null);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
    }
}
