/*
 * Serves three agent-facing endpoints that read from the database through the shared ParamQuery
 * builder and write the JSON result or an error straight to the HttpContext. Each endpoint first
 * looks up an enabled sys_user and stops with a failure response if none is found. The team
 * listing then branches on the request type to list downstream organizations or sales totals. The
 * two material endpoints resolve a warehouse linked to the user's organization, page through its
 * materials and add the user's shopping-cart count.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    { 
        /// <summary>
        /// Lists organizations related to the signed-in worker's organization, with the kind of
        /// list chosen by "type"; a type other than 1, 2 or 3 leaves data as an empty list and
        /// still answers with success.
        /// </summary>
        public void MyTeamListByType(HttpContext context, SecureWorker Secureuser)
        {
            var usercode = Secureuser.WorkerCode;
            var level = context.Request["OrganizeLevel"];
            var type = context.Request["type"];

            var result = new sys_userService().GetModel(ParamQuery.Instance()
               .Select("UserCode,OrganizeCode").AndWhere("UserCode", usercode).AndWhere("IsEnable", 1)) ?? new sys_user();
            int t = 0;
            // The organization code returned here scopes the NetPointLevel name lookup in types 2
            // and 3; the ref counter is not read afterwards.
            var result2 = new sys_userService().GetUserOrgnaize(usercode, ref t);
            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // Single quotes are doubled because this value is interpolated directly inside a
            // quoted SQL literal below, for example O'K becomes O''K.
            var orgCode = (result2 ?? "").Replace("'", "''");
            List<object> list = new List<object>();
            List<object> rows = new List<object>();
            List<object> data = new List<object>();
            List<RecommandOrganize> mylist = new List<RecommandOrganize>();
            // Type 1 returns valid-point organizations at the requested level that name the user's
            // organization as recommender, with SumMoney as a blank placeholder column.
            if (type == "1")
            {
                data = new sys_organizeService().GetDynamicList(ParamQuery.Instance()
                    .Select("OrganizeCode,OrganizeName,OrganizeLevel,'' as SumMoney")
                    .AndWhere("OrganizeLevel", level)
                    .AndWhere("RecommandOrganize", result.OrganizeCode)
                    .AndWhere("IsValidPoint", 1));
            }
            // Type 2 totals PayMoeny of retail sales fronted by the user's organization per
            // organization name, level name and picture, largest total first.
            if (type == "2")
            {
                data = new psi_retailsalesService().GetDynamicList(ParamQuery.Instance().Select(
                    $" b.organizename,sum(PayMoeny) as SumMoney,c.text as OrganizeLevelName,b.PicUrl  ")
                    .From($" psi_retailsales a left join sys_organize b on a.FrontOrganize=b.OrganizeCode "+
                    $"left join (select value,text from sys_code where codetype='NetPointLevel' and OrganizeCode ='{orgCode}') c on c.value=b.Organizelevel")
                    .AndWhere("FrontOrganize", result.OrganizeCode).GroupBy(" b.organizename,c.text,b.PicUrl ").OrderBy(" sum(PayMoeny)  desc"));
            }
            if (type == "3") //顾客
            {
                // Level names come from sys_code rows of type NetPointLevel owned by orgCode,
                // left-joined so organizations without a matching level still appear.
                data = new sys_organizeService().GetDynamicList(ParamQuery.Instance().Select(" A.OrganizeCode,A.OrganizeName,c.text as OrganizeLevelName,0 as SumMoney,A.PicUrl ").From($"sys_organize A left join (select value,text from sys_code " +
                    $"where codetype='NetPointLevel' and OrganizeCode ='{orgCode}') c on c.value=A.Organizelevel").AndWhere("A.UperOrganize", result.OrganizeCode).AndWhere("A.IsValidPoint", 1).OrderBy(" A.createdate desc "));
                // One warehouse query and one sum query run per listed organization, replacing the
                // placeholder 0 in SumMoney.
                foreach (dynamic item in data)
                {
                    string OrganizeCode = item.OrganizeCode;
                    // When no warehouse is mapped to the organization, a blank sys_warehouse is
                    // used and its empty code feeds the sum query.
                    sys_warehouse sys_warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("A.*").From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ").AndWhere("B.OrganizeCode", OrganizeCode)) ?? new sys_warehouse();
                    // Only transfer-outs with AuditState "passed" received into that warehouse are
                    // summed.
                    decimal SumMoney = new psi_transferOutService().GetField<decimal>(ParamQuery.Instance().Select("sum(TotalMoney)").AndWhere("AuditState", "passed").AndWhere("ReceiveWarehouse", sys_warehouse.WarehouseCode));
                    item.SumMoney = SumMoney;
                }
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }
        /// <summary>
        /// 获取平台申领商品
        /// </summary>
        /// <param name="context"></param>
        public void GetParentWarehouseMaterial(HttpContext context) {
            // The Moblie request value is matched against UserCode.
            string Moblie = context.Request["Moblie"];
            var result = new sys_userService().GetModel(ParamQuery.Instance()
               .Select("*").AndWhere("UserCode", Moblie).AndWhere("IsEnable", 1)) ?? new sys_user();
            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // Looks for the parent of the warehouse mapped to the user's organization by joining
            // that warehouse's ParentCode back to sys_warehouse.
            sys_warehouse sys_warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("C.*").From(@"sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B 
                        on A.WarehouseCode=B.WarehouseCode INNER JOIN sys_warehouse C on 
                        A.ParentCode=C.WarehouseCode").AndWhere("B.OrganizeCode", result.OrganizeCode)) ?? new sys_warehouse();
            // With no parent found, the organization's own mapped warehouse is used instead; only
            // when both are missing does the request fail.
            if (string.IsNullOrEmpty(sys_warehouse.WarehouseCode)) {
                sys_warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("*").From(@"sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B 
                        on A.WarehouseCode=B.WarehouseCode ").AndWhere("B.OrganizeCode", result.OrganizeCode)) ?? new sys_warehouse();
                if (string.IsNullOrEmpty(sys_warehouse.WarehouseCode))
                {
                    APIUtility.AjaxFail("0", "上级申领仓库不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
            }
            string Type = context.Request["Type"];//1促销购 2赠送购
            string UsedBrand = context.Request["UsedBrand"];
            string Name = context.Request["Name"];
            // CheckNum is evaluated twice; a result of 0 falls back to page 1 and a page size of
            // 20.
            int PageNum = (CheckNum(context.Request["PageNum"]) == 0) ? 1 : CheckNum(context.Request["PageNum"]);
            int PageSize = (CheckNum(context.Request["PageSize"]) == 0) ? 20 : CheckNum(context.Request["PageSize"]);
            var data = new sms_materialService().GetMaterial(result, sys_warehouse, Type, UsedBrand, Name, PageNum, PageSize);

            // The cart count covers the user's cart rows with type "1" and is returned alongside
            // the material page.
            int ShoppingCartNum = new psi_AgentShoppingCartService().GetField<int>(ParamQuery.Instance().Select("Count(*)").AndWhere("Mobile", result.UserCode).AndWhere("type", "1"));

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { data = data, ShoppingCartNum = ShoppingCartNum }), "操作成功", context);
        }
        /// <summary>
        /// 获取平台申领商品（没有绑定价格仓的账户）
        /// </summary>
        /// <param name="context"></param>
        public void GetWarehouseMaterial(HttpContext context)
        {
            // Unlike the parent variant, only the organization's own mapped warehouse is tried,
            // with no parent lookup or fallback.
            string Moblie = context.Request["Moblie"];
            var result = new sys_userService().GetModel(ParamQuery.Instance()
               .Select("*").AndWhere("UserCode", Moblie).AndWhere("IsEnable", 1)) ?? new sys_user();
            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_warehouse sys_warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("A.*").From(@"sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B 
                        on A.WarehouseCode=B.WarehouseCode ").AndWhere("B.OrganizeCode", result.OrganizeCode)) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(sys_warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "上级申领仓库不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string Type = context.Request["Type"];//1促销购 2赠送购
            string UsedBrand = context.Request["UsedBrand"];
            string Name = context.Request["Name"];
            int PageNum = (CheckNum(context.Request["PageNum"]) == 0) ? 1 : CheckNum(context.Request["PageNum"]);
            int PageSize = (CheckNum(context.Request["PageSize"]) == 0) ? 20 : CheckNum(context.Request["PageSize"]);
            // Materials are fetched through the no-level-price query with the same filters and
            // paging as the parent variant.
            var data = new sms_materialService().GetMaterialNoLevelPrice(result, sys_warehouse, Type, UsedBrand, Name, PageNum, PageSize);
            int ShoppingCartNum = new psi_AgentShoppingCartService().GetField<int>(ParamQuery.Instance().Select("Count(*)").AndWhere("Mobile", result.UserCode).AndWhere("type", "1"));

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { data = data, ShoppingCartNum = ShoppingCartNum }), "操作成功", context);
        }

    }


}
