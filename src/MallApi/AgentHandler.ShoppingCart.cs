/*
 * Serves an agent's shopping cart over HTTP: deleting items, submitting the cart, creating a
 * pickup order and reading the cart back. Each handler first looks up the caller's account by
 * matching the "Moblie" value against UserCode. If no account is found, it writes a failure reply
 * and returns at once. Otherwise it hands the request data to psi_transfersapplyGoodsService and
 * writes the outcome through APIUtility. Three handlers parse a JSON body from getJson, while
 * GetAgentShoppingCart reads plain request values instead.
 */
using System.Web;
using System.Net;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Web.WebAPI.API;
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        #region 删除购物车
        public void DeleteAgentShoppingCart(HttpContext context)
        {
            var json = getJson(context);
            JObject jo = JsonConvert.DeserializeObject<JObject>(json);

            // The body must contain a Moblie key; without it the indexer gives null and ToString
            // throws before any reply is written.
            var Moblie = jo["Moblie"].ToString();
            // The null-coalesce turns a missing row into an empty model, so one UserCode check
            // covers it; only this handler also requires IsEnable = 1.
            var user = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", Moblie).AndWhere("IsEnable", 1), true) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // ID stays a dynamic JToken, so the service method it is passed to is bound at runtime
            // from whatever shape the client sent.
            dynamic ID = jo["ID"];

            // A result of 0 means nothing was deleted; any other value is reported as success.
            int result = new psi_transfersapplyGoodsService().DeleteAgentShoppingCart(ID, user);
            if (result == 0)
            {
                APIUtility.AjaxFail("-1", "删除失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            APIUtility.AjaxSuccess("0", "操作成功", context);
        }
        #endregion

        #region 提交购物车
        public void SubmitAgentShoppingCart(HttpContext context)
        {
            var json = getJson(context);
            JObject jo = JsonConvert.DeserializeObject<JObject>(json);

            string Moblie = jo["Moblie"].ToString();
            var user = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", Moblie), true) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // Count is bound at runtime on the token, so an empty JSON array gets the empty-cart
            // reply, while a missing key leaves a null dynamic that cannot be counted.
            dynamic materials = jo["materials"];
            if (materials.Count == 0)
            {
                APIUtility.AjaxFail("-1", "未添加商品,提交失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // Only warehouseType is checked for emptiness; type is passed on as given.
            string type = jo["type"].ToString();
            string warehouseType = jo["warehouseType"].ToString();
            if (string.IsNullOrEmpty(warehouseType))
            {
                APIUtility.AjaxFail("0", "仓库类型不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // group is optional and falls back to an empty string when absent.
            string group = jo["group"] == null ? "" : jo["group"].ToString();
            int result = new psi_transfersapplyGoodsService().SubmitAgentShoppingCart(type, warehouseType, user, group, materials);
            if (result == 0)
            {
                APIUtility.AjaxFail("-1", "提交失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            APIUtility.AjaxSuccess("0", "加入清单成功", context);
        }
        #endregion

        #region 创建提货单
        public void SubmitPickup(HttpContext context)
        {
            var json = getJson(context);
            JObject jo = JsonConvert.DeserializeObject<JObject>(json);

            string Moblie = jo["Moblie"].ToString();
            var user = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", Moblie), true) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // Finds a warehouse mapped to the user's organization through
            // sys_warehouseOrganizeMap; an empty WarehouseCode means the organization has no
            // mapped warehouse.
            var wh = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("A.*").From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ").AndWhere("B.OrganizeCode", user.OrganizeCode), true) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(wh.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            dynamic materials = jo["materials"];
            if (materials.Count == 0)
            {
                APIUtility.AjaxFail("-1", "未添加商品,提交失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The whole parsed body goes to the service so it can read further pickup fields, and
            // its returned string becomes the reply payload.
            string ret = new psi_transfersapplyGoodsService().CreatePickup(user, wh, jo, materials);
            APIUtility.AjaxSuccessMsg(ret, "操作成功", context);
        }
        #endregion

        #region 获取购物车
        public void GetAgentShoppingCart(HttpContext context)
        {
            // The HttpRequest indexer looks across query string, form, cookies and server
            // variables, so these values can arrive by GET or POST.
            string Moblie = context.Request["Moblie"];
            var user = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", Moblie), true) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                // This failure message also echoes the submitted Moblie value.
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!" + Moblie, HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string type = context.Request["type"];
            string warehouseType = context.Request["warehouseType"];
            if (string.IsNullOrEmpty(warehouseType))
            {
                APIUtility.AjaxFail("0", "仓库类型不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var dt = new psi_transfersapplyGoodsService().GetAgentShoppingCart(type, warehouseType, user);
            // The table is serialized with JsonAllStringConvert before being sent as the success
            // payload.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功", context);
        }
        #endregion

    }
}
