/*
 * Handles a transfer-application submission by reading the JSON request body, logging it, and
 * resolving the user by UserCode and then that user's warehouse through the warehouse–organization
 * map. It then checks that materials were sent and passes every request field to
 * psi_transfersapplyGoodsService.CreateTransfersapply. On success it notifies the organization
 * mapped to the warehouse's ParentCode and replies with the new order code. Each failed check
 * sends an AjaxFail reply and returns, so nothing after it runs.
 */
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Core.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


/// <summary>
/// 经销商进货订单
/// </summary>
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        //增加转账申请单
        public void SubmitTransfersapply(HttpContext context)
        {
            string sendData = getJson(context);
            // The raw body is logged before it is parsed, so a request that later fails is still
            // recorded.
            logDB("SubmitTransfersapply", "", sendData);

            dynamic data = (JObject)JsonConvert.DeserializeObject(sendData);
            string UserCode = data["Moblie"].ToString();
            sys_userService userServ = new sys_userService();
            // GetModel can yield null here, and the ?? fallback to an empty sys_user lets the
            // UserCode check below treat an unknown user the same as an empty code.
            sys_user user = userServ.GetModel(ParamQuery.Instance().Select("*")
    .AndWhere("UserCode", UserCode), true) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_warehouseService warehouserServ = new sys_warehouseService();
            // The join picks the warehouse by the user's OrganizeCode rather than by any warehouse
            // code sent in the request.
            sys_warehouse warehouseModel = warehouserServ.GetModel(ParamQuery.Instance().Select("A.*")
                .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                .AndWhere("B.OrganizeCode", user.OrganizeCode), true) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouseModel.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            dynamic materials = data["materials"];
            // An empty materials array is rejected before any order is created.
            if (materials.Count == 0)
            {
                APIUtility.AjaxFail("0", "提交物料信息异常!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string warehouseType = data["warehouseType"].ToString();
            // Optional fields fall back to an empty string when their key is absent, so the
            // service always receives strings.
            string remarks = (data["remark"] == null ? "" : data["remark"]);
            string MobilePerson = (data["MobilePerson"] == null ? "" : data["MobilePerson"]);
            string Mobile = (data["Mobile"] == null ? "" : data["Mobile"]);
            string DetailAddress= (data["DetailAddress"] == null ? "" : data["DetailAddress"]);
            string PayPicUrl = (data["PayPicUrl"] == null ? "" : data["PayPicUrl"]);
            string PayType = (data["PayType"] == null ? "" : data["PayType"]);
            string ApplyType = (data["ApplyType"] == null ? "" : data["ApplyType"]);
            psi_transfersapplyGoodsService orderService = new psi_transfersapplyGoodsService();

            string orderCode = "";
            // The order code comes back through the out parameter, and a null or empty result
            // string is the only failure signal checked.
            string res = orderService.CreateTransfersapply(warehouseModel.WarehouseCode, warehouseModel.ParentCode, warehouseType, user, remarks, MobilePerson, Mobile, DetailAddress, PayPicUrl, PayType, ApplyType, materials, out orderCode);
            if (string.IsNullOrEmpty(res))
            {
                APIUtility.AjaxFail("-1", "提交失败!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                sys_warehouseOrganizeMapService mawarehouseOrganizeMapServ = new sys_warehouseOrganizeMapService();
                // This looks up the organization that owns the parent warehouse, which receives
                // the approval request built from AgentMicroPath.InStock with orderCode and
                // UserCode.
                sys_warehouseOrganizeMap mawarehouseOrganizeMapModel = mawarehouseOrganizeMapServ.GetModel(ParamQuery.Instance().Select("OrganizeCode")
                    .AndWhere("WarehouseCode", warehouseModel.ParentCode), true);

                //通知总部
                sys_WebMessageService webMessageServ = new sys_WebMessageService();
                webMessageServ.SendMsg(mawarehouseOrganizeMapModel.OrganizeCode, AgentMessageType.InStock, user.UserName + "进货申请审核",
                    string.Format(AgentMicroPath.InStock, orderCode, UserCode), user.UserCode, user.OrganizeCode);

                // The new order code is the success payload.
                APIUtility.AjaxSuccessMsg(orderCode, "操作成功", context);
            }

        }
    } 
}
