/*
 * Two agent endpoints that each look up the caller's enabled sys_user record by worker code and
 * work from its OrganizeCode. SaleBackStock reads a JSON body, finds the warehouse mapped to that
 * organization and hands the logistics details to CreateWarehousing, reporting success only when
 * it returns 1. GetPendingSettlement reads paging and filter values from the request and returns
 * that organization's pending settlement work orders.
 */
using Newtonsoft.Json.Linq;
using System.Web;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using Newtonsoft.Json;
using System.Net;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void SaleBackStock(SecureWorker user, HttpContext context)
        {
            // Starting at 0 means a missing user or empty OrganizeCode skips the work and falls
            // through to the failure response.
            int result = 0;
            string msg = "";
            // Only a user with this worker code and IsEnable = 1 matches.
            sys_user model = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", user.WorkerCode).AndWhere(nameof(sys_user.IsEnable), 1));
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                string paramData = getJson(context);
                dynamic data = (JObject)JsonConvert.DeserializeObject(paramData);
                string Logisticscompany = data["logisticscompany"];
                string logisticsbillno = data["logisticsbillno"];
                string outbillno = data["outbillno"];
                string billno = data["billno"];
                string remark = data["remark"];
                // 获取仓库
                sys_warehouse sys_Warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("A.*").From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ").AndWhere("B.OrganizeCode", model.OrganizeCode));
                // Without a warehouse the method answers with its own message and returns early,
                // so CreateWarehousing is never reached.
                if (sys_Warehouse == null || string.IsNullOrEmpty(sys_Warehouse.WarehouseCode))
                {
                    APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // msg is passed by ref, and whatever text the service leaves in it becomes the
                // success payload below.
                result = new psi_warehousingService().CreateWarehousing(outbillno, remark, sys_Warehouse, model, Logisticscompany, logisticsbillno, ref msg);
            }
            if (result == 1)
            {
                APIUtility.AjaxSuccessMsg(msg ?? "", "操作成功", context);
            }
            else
            {
                // The failure code sent back is the service result itself, such as 0 when no user
                // or organization matched.
                APIUtility.AjaxFail(result.ToString() ?? "", "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        public void GetPendingSettlement(SecureWorker user, HttpContext context)
        {
            sms_WorkOrderService sms_WorkOrderService = new sms_WorkOrderService();
            int pageSize = 20;
            int pageNum = 1;
            // When CheckNum yields 0 the default stays, so pageSize remains 20; any other value
            // replaces it.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            string StartDate = context.Request["StartDate"];
            string EndDate = context.Request["EndDate"];
            string serviceType = context.Request["ServiceType"];
            // Only OrganizeCode is selected because the query below needs nothing else.
            sys_user model = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere(nameof(sys_user.IsEnable), 1));
            // The dates and service type are passed on as raw request strings.
            dynamic list = sms_WorkOrderService.GetAgentPendingSettlement(model.OrganizeCode, serviceType, StartDate, EndDate, pageSize, pageNum);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
    }
}
