/*
 * Handles mini-program requests from a service center: submitting a retail sale, submitting and
 * cancelling a return application, paging through warehouse stock and viewing one transfer's
 * detail. Each handler first resolves the caller from the Moblie value to an enabled sys_user.
 * Every handler except CancelRecycling then also resolves the warehouse mapped to that user's
 * organization. A missing account or warehouse ends the request with a failure response. Creation
 * and cancellation go to the psi_* services and queries to sms_materialService; results return
 * through APIUtility, and the submit handlers read a JSON body while the read handlers read
 * request parameters.
 */
using System.Collections.Generic;
using System.Web;
using System.Net;
using Bralera.Web.WebAPI.API;
using Bralera.Utils;
using Bralera.Models;
using Newtonsoft.Json.Linq;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Core;
using Newtonsoft.Json;
using Bralera.Core.Enum;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 小程序 服务中心
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 服务中心提交零售申请
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SubmitRetailsales(SecureWorker user, HttpContext context)
        {

            #region 获取前端数据
            // The body must be a JSON object for the cast to succeed. The Moblie, materials and
            // warehouseType keys read below must be present, because ToString or Count on a
            // missing key throws instead of producing a failure response.
            string json = getJson(context);
            JObject ob;
            ob = (JObject)JsonConvert.DeserializeObject(json);

            string Moblie = ob["Moblie"].ToString();      //服务中心账号


            #endregion

            #region 服务中心验证
            sys_userService UService = new sys_userService();
            // The account must match Moblie and have IsEnable = 1. A miss becomes an empty
            // sys_user through ??, so the UserCode test below covers both an unknown and a
            // disabled account.
            sys_user userInfo = UService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)) ?? new sys_user();
            //判断账号是否存在
            if (string.IsNullOrEmpty(userInfo.UserCode))
            {
                // Validation failures send code "0" with HTTP 405 and return at once, so nothing
                // is created.
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            // Joins sys_warehouse to sys_warehouseOrganizeMap on WarehouseCode and filters by the
            // user's OrganizeCode. The empty fallback lets the WarehouseCode test catch an
            // organization with no mapped warehouse.
            sys_warehouse warehouseInfo = new sys_warehouseService().GetModel(ParamQuery.Instance()
                                                                            .Select("A.*")
                                                                            .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                                                                            .AndWhere("B.OrganizeCode", userInfo.OrganizeCode)) ?? new sys_warehouse();
            //判断账号是否存在
            if (string.IsNullOrEmpty(warehouseInfo.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            #endregion

            #region 检验物料

            // materials is read as dynamic, so Count is resolved at runtime against the JSON
            // array. An empty array is rejected here, before any bill is created.
            dynamic jsonList = ob["materials"];
            if (jsonList.Count == 0)
            {
                APIUtility.AjaxFail("0", "提交物料信息异常!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            #endregion

            #region 创建零售单
            //仓库类型 
            string warehouseType = ob["warehouseType"].ToString();
            //零售单号
            string BillNo = "";
            //创建
            int count = new psi_retailsalesGoodsService().CreateRetailsales(ob, warehouseInfo, warehouseType, userInfo, jsonList,ref BillNo);
            // CreateRetailsales fills BillNo through ref and returns a count. Zero is treated as
            // failure and reported with code "-1", which separates it from the "0" validation
            // failures.
            if (count == 0)
            {
                APIUtility.AjaxFail("-1", "提交失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // On success the generated bill number is the response payload, so the client can
            // refer to the new bill.
            APIUtility.AjaxSuccessMsg(BillNo, "操作成功", context);
            #endregion
        }

        /// <summary>
        /// 服务中心 申请提交
        /// </summary>
        /// <param name="context"></param>
        public void SubmitRecycling(HttpContext context)
        {

            #region 获取前端数据
            // Runs the same body, account, warehouse and materials checks as SubmitRetailsales;
            // only the service called and the follow-up message differ.
            string json = getJson(context);
            JObject ob;
            ob = (JObject)JsonConvert.DeserializeObject(json);

            string Moblie = ob["Moblie"].ToString();      //服务中心账号


            #endregion

            #region 服务中心验证
            sys_userService UService = new sys_userService();
            sys_user userInfo = UService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)) ?? new sys_user();
            //判断账号是否存在
            if (string.IsNullOrEmpty(userInfo.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            sys_warehouse warehouseInfo = new sys_warehouseService().GetModel(ParamQuery.Instance()
                                                                            .Select("A.*")
                                                                            .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                                                                            .AndWhere("B.OrganizeCode", userInfo.OrganizeCode)) ?? new sys_warehouse();
            //判断账号是否存在
            if (string.IsNullOrEmpty(warehouseInfo.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            #endregion

            #region 检验物料

            dynamic jsonList = ob["materials"];
            if (jsonList.Count == 0)
            {
                APIUtility.AjaxFail("0", "提交物料信息异常!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            #endregion

            #region 创建出库单
            int count;
            //仓库类型 
            string warehouseType = ob["warehouseType"].ToString();
            //出库申请单号
            string BillNo = "";
            
            // CreateRecycling fills BillNo through ref. The notification below is sent only when
            // this call returns nonzero.
            count = new psi_transfersapplyGoodsService().CreateRecycling(ob, warehouseInfo, warehouseType, userInfo, jsonList, ref BillNo);
            if (count == 0)
            {
                APIUtility.AjaxFail("-1", "提交失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            #region 发送消息
            // The recipient is the organization mapped to the parent of the caller's warehouse.
            // warehouseInfo.ParentCode is looked up in sys_warehouseOrganizeMap to get its
            // OrganizeCode.
            var mainOrg = new sys_warehouseOrganizeMapService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("WarehouseCode", warehouseInfo.ParentCode));

            // The message link is AgentMicroPath.OutStock formatted with the bill number and the
            // caller's Moblie. The sender is recorded as the caller's user code and organization
            // code.
            new sys_WebMessageService().SendMsg(mainOrg.OrganizeCode, AgentMessageType.OutStock, userInfo.UserName + "退货申请审核", string.Format(AgentMicroPath.OutStock, BillNo, Moblie), userInfo.UserCode, userInfo.OrganizeCode);






            #endregion
            // The bill number is returned only after the message call has completed.
            APIUtility.AjaxSuccessMsg(BillNo, "操作成功", context);

            #endregion
        }

        /// <summary>
        /// 取消退货单
        /// </summary>
        /// <param name="context"></param>
        public void CancelRecycling(HttpContext context)
        {
            #region 获取前端数据
            // Cancelling needs only the account and does no warehouse lookup. The bill is passed
            // to the service together with the resolved user.
            string json = getJson(context);
            JObject ob;
            ob = (JObject)JsonConvert.DeserializeObject(json);

            string Moblie = ob["Moblie"].ToString();      //服务中心账号


            #endregion

            #region 服务中心验证
            sys_userService UService = new sys_userService();
            sys_user userInfo = UService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)) ?? new sys_user();
            //判断账号是否存在
            if (string.IsNullOrEmpty(userInfo.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            #endregion

            #region 退货单验证
            // BillNo must be present in the body. The service receives the user and the bill
            // number and returns a count; zero is reported as failure with code "-1".
            string billNo = ob["BillNo"].ToString();

            var Count = new psi_transfersapplyGoodsService().CancelRecycling(userInfo, billNo);
            if (Count == 0)
            {
                APIUtility.AjaxFail("-1", "取消失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // Unlike the submit handlers, success returns "0" as the payload rather than a bill
            // number.
            APIUtility.AjaxSuccess("0", "操作成功", context);

            #endregion

        }

        /// <summary>
        /// 获取服务中心库存
        /// </summary>
        /// <param name="context"></param>
        public void GetAgentWarehouseStock(HttpContext context)
        {
            #region 服务中心验证

            // The read handlers take their values from context.Request. In ASP.NET this indexer
            // searches the query string and form values, so the parameters can arrive either way.
            string Moblie = context.Request["Moblie"];

            sys_userService UService = new sys_userService();
            sys_user userInfo = UService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)) ?? new sys_user();
            //判断账号是否存在
            if (string.IsNullOrEmpty(userInfo.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            sys_warehouse warehouseInfo = new sys_warehouseService().GetModel(ParamQuery.Instance()
                                                                            .Select("A.*")
                                                                            .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                                                                            .AndWhere("B.OrganizeCode", userInfo.OrganizeCode)) ?? new sys_warehouse();
            //判断账号是否存在
            if (string.IsNullOrEmpty(warehouseInfo.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            #endregion

            #region 筛选查询

            // Optional filters, passed unchanged to the stock query; each is null when absent.
            string lightspotBrand = context.Request["Type"];
            string useBrand = context.Request["UsedBrand"];
            string MaterialName = context.Request["Name"];
            string warehouseType = context.Request["warehouseType"];
            //物料类型编码
            string materialGroup = context.Request["MaterialGroup"];
            //当前页
            int pageIndex = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);
            //一页显示条数
            int pageSize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);
           
          
            // The user and the resolved warehouse are passed along with every filter and the
            // paging values.
            var modelList = new sms_materialService().GetAgentWarehouseStock(userInfo, warehouseInfo, lightspotBrand, useBrand, MaterialName,warehouseType, materialGroup, pageIndex, pageSize);


            //返回
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(modelList), "操作成功", context);

            #endregion

        }

        /// <summary>
        /// 服务中心物流明细
        /// </summary>
        /// <param name="context"></param>
        public void GetAgentTransfersDetail(HttpContext context)
        {
            #region 服务中心验证

            string Moblie = context.Request["Moblie"];

            sys_userService UService = new sys_userService();
            sys_user userInfo = UService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)) ?? new sys_user();
            //判断账号是否存在
            if (string.IsNullOrEmpty(userInfo.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            sys_warehouse warehouseInfo = new sys_warehouseService().GetModel(ParamQuery.Instance()
                                                                            .Select("A.*")
                                                                            .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                                                                            .AndWhere("B.OrganizeCode", userInfo.OrganizeCode)) ?? new sys_warehouse();
            //判断账号是否存在
            if (string.IsNullOrEmpty(warehouseInfo.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            #endregion

            #region 单据验证
            // Only emptiness is checked here; a nonexistent bill number still reaches the detail
            // query.
            string billNo = context.Request["BillNo"];
            if(string.IsNullOrEmpty(billNo))
            {
                APIUtility.AjaxFail("0", "单据不存在!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            #endregion

            #region 获取详情
            // The detail is queried with the caller's warehouse, and the process history with the
            // "instock" key. Both return together in one object with Detail and Process fields.
            object modelList = new sms_materialService().GetAgentTransfersDetail(warehouseInfo, billNo);

            List<ProcessModel> processList = new psi_retailsalesService().GetAllProcess(billNo, "instock");

            //返回
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                Detail = modelList,
                Process = processList
            }), "操作成功", context);

            #endregion

        }
    }
}
