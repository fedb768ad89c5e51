/*
 * Serves agent-facing bill queries: single-bill details and paged bill lists for transfers,
 * wholesale sales, pickups and returns. Each handler first resolves the caller to a sys_user, then
 * finds the warehouse joined to that user's OrganizeCode through sys_warehouseOrganizeMap, and
 * only then queries bills, because every sms_materialService call takes that warehouse. Lookup
 * failures end the request through APIUtility.AjaxFail with MethodNotAllowed. Results go through
 * JsonAllStringConvert into APIUtility.AjaxSuccess; the detail handlers also attach a process list
 * from psi_retailsalesService.GetAllProcess, keyed by bill number and a bill-kind tag.
 */
using Bralera.Utils;
using Bralera.Models;
using System.Web;
using System.Net;
using Bralera.Core;
using System.Collections.Generic;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 进销存领用
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 获取调拨单详细
        /// </summary>
        public void GetAgentCheckTransfersDetail(HttpContext context)
        {
            // This handler identifies the caller by the MicroOpenid request value, while every
            // other handler here uses Moblie.
            string MicroOpenid = context.Request["MicroOpenid"];//微信授权
            sys_userService userService = new sys_userService();
            // The ?? fallback turns a missing row into an empty sys_user, so the single UserCode
            // check below covers both "not found" and "found without a code".
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("microopenid", MicroOpenid)) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                // An unmatched openid returns without writing either a success or a failure
                // response, unlike the other handlers.
                return;
            }
            sys_warehouseService warehouseService = new sys_warehouseService();
            // Selects A.* so the result maps onto sys_warehouse even though the filter is on the
            // mapping table's OrganizeCode.
            sys_warehouse warehouse = warehouseService.GetModel(ParamQuery.Instance().Select("A.*")
                                .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                .AndWhere("B.OrganizeCode", user.OrganizeCode)
                ) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            psi_transfersapplyService retailsalesService = new psi_transfersapplyService();
            // Finds the user's own FirstStock transfer application by matching
            // TransfersapplyPerson to the user's code; there is no ?? fallback, so null is
            // possible here.
            psi_transfersapply retailsales = retailsalesService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("ApplyType", "FirstStock")
                .AndWhere("TransfersapplyPerson", user.UserCode)
                );
            // Both null and a row with an empty BillNo skip the response entirely, so the caller
            // gets no success body in that case.
            if (retailsales != null&&!string.IsNullOrEmpty(retailsales.BillNo))
            {
                sms_materialService mater = new sms_materialService();
                // The detail is read within the user's warehouse using the application's BillNo,
                // not a bill number supplied in the request.
                var returnsDetail = mater.GetAgentTransfersDetail(warehouse,retailsales.BillNo);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(returnsDetail), "操作成功", context);
            }
        }

        /// <summary>
        /// 批发销售详细
        /// </summary>
        public void GetAgentRetailsalesDetail(HttpContext context)
        {
            // The Moblie value is compared with the UserCode column, and IsEnable = 1 excludes
            // disabled accounts even when the code matches.
            string Moblie = context.Request["Moblie"];
            sys_userService userService = new sys_userService();
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)
                ) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_warehouseService warehouseService = new sys_warehouseService();
            sys_warehouse warehouse = warehouseService.GetModel(ParamQuery.Instance().Select("A.*")
                      .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                      .AndWhere("B.OrganizeCode", user.OrganizeCode)) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string BillNo = context.Request["BillNo"];//单据编号
            // BillNo is only checked for presence; whether it exists or belongs to this warehouse
            // is left to the service query, which receives both.
            if (string.IsNullOrEmpty(BillNo))
            {
                APIUtility.AjaxFail("0", "单据不存在!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sms_materialService mater = new sms_materialService();
            // Bill lines come from sms_materialService, scoped to the resolved warehouse.
            var RetailsalesDetail = mater.GetAgentRetailsalesDetail(warehouse, BillNo);
            psi_retailsalesService retailsalesService = new psi_retailsalesService();
            // The "sales" tag selects which process records GetAllProcess returns for this bill
            // number.
            List<ProcessModel> Processlist = retailsalesService.GetAllProcess(BillNo, "sales");
            // The anonymous object gives the JSON two keys, Retailsales and Processlist; the
            // pickup and returns handlers reuse the same key names.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                Retailsales = RetailsalesDetail,
                Processlist = Processlist
            }), "操作成功", context);
        }

        /// <summary>
        /// 拣货出库详细
        /// </summary>
        public void GetAgentPickupDetail(HttpContext context)
        {
            // Same user, warehouse and BillNo checks as the wholesale detail handler, in the same
            // order; only the service method and process tag differ.
            string Moblie = context.Request["Moblie"];
            sys_userService userService = new sys_userService();
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)
                ) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_warehouseService warehouseService = new sys_warehouseService();
            sys_warehouse warehouse = warehouseService.GetModel(ParamQuery.Instance().Select("A.*")
                      .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                      .AndWhere("B.OrganizeCode", user.OrganizeCode)) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string BillNo = context.Request["BillNo"];//单据编号
            if (string.IsNullOrEmpty(BillNo))
            {
                APIUtility.AjaxFail("0", "单据不存在!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sms_materialService mater = new sms_materialService();
            // Although stored in a variable named RetailsalesDetail, this holds the pickup detail
            // from GetAgentPickupDetail.
            var RetailsalesDetail = mater.GetAgentPickupDetail(warehouse, BillNo);
            psi_retailsalesService retailsalesService = new psi_retailsalesService();
            // The "pickup" tag requests the pickup process records for this bill.
            List<ProcessModel> Processlist = retailsalesService.GetAllProcess(BillNo, "pickup");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                Retailsales = RetailsalesDetail,
                Processlist = Processlist
            }), "操作成功", context);
        }
        /// <summary>
        /// 退货入库详细
        /// </summary>
        public void GetAgentReturnsDetail(HttpContext context)
        {
            // Returns detail follows the same three-step validation: enabled user, mapped
            // warehouse, non-empty BillNo.
            string Moblie = context.Request["Moblie"];
            sys_userService userService = new sys_userService();
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)
                ) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_warehouseService warehouseService = new sys_warehouseService();
            sys_warehouse warehouse = warehouseService.GetModel(ParamQuery.Instance().Select("A.*")
                      .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                      .AndWhere("B.OrganizeCode", user.OrganizeCode)) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string BillNo = context.Request["BillNo"];//单据编号
            if (string.IsNullOrEmpty(BillNo))
            {
                APIUtility.AjaxFail("0", "单据不存在!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sms_materialService mater = new sms_materialService();
            var RetailsalesDetail = mater.GetAgentReturnsDetail(warehouse, BillNo);
            psi_retailsalesService retailsalesService = new psi_retailsalesService();
            // The "backstock" tag requests the return-to-stock process records for this bill.
            List<ProcessModel> Processlist = retailsalesService.GetAllProcess(BillNo, "backstock");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                Retailsales = RetailsalesDetail,
                Processlist = Processlist
            }), "操作成功", context);
        }
        /// <summary>
        /// 获取单据
        /// </summary>
        public void GetAgentRetailsalesBills(HttpContext context)
        {
            // Bill list for the caller; unlike the detail handlers, it also validates the user's
            // organization before the warehouse lookup.
            string Moblie = context.Request["Moblie"];
            sys_userService userService = new sys_userService();
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)
                ) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_organizeService organizeService = new sys_organizeService();
            // Only an organization row with IsValidPoint = 1 counts; this lookup has no ??
            // fallback.
            sys_organize organize = organizeService.GetModel(ParamQuery.Instance().Select("*")
                      .AndWhere("OrganizeCode", user.OrganizeCode).AndWhere("IsValidPoint", 1));
            if (string.IsNullOrEmpty(organize.OrganizeCode))
            {
                APIUtility.AjaxFail("0", "用户所在部门不存在，请确认!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_warehouseService warehouseService = new sys_warehouseService();
            sys_warehouse warehouse = warehouseService.GetModel(ParamQuery.Instance().Select("A.*")
                      .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                      .AndWhere("B.OrganizeCode", user.OrganizeCode)) ?? new sys_warehouse();
            // A missing warehouse is not always an error here; the outcome depends on the
            // organization's NetPointType.
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                // TrimEnd makes a value of only trailing spaces, e.g. "   ", count as empty, so
                // such an organization gets an empty success instead of a failure.
                if (string.IsNullOrEmpty(organize.NetPointType) || string.IsNullOrEmpty(organize.NetPointType.TrimEnd()))
                {
                    // Replies with an empty data string and a success message, so an organization
                    // without a point type and without a warehouse sees no bills rather than an
                    // error.
                    APIUtility.AjaxSuccess("", "操作成功", context);
                    return;
                }
                else
                    APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                // Reached after AjaxFail in the else branch, so both branches end the request.
                return;
            }
            // startDate and endDate are passed to the service as raw strings and stay null when
            // absent; no parsing happens in this handler.
            string startDate = context.Request["startDate"];
            string endDate = context.Request["endDate"];
            string Name = context.Request["Name"];//搜索的内容
            string billType = context.Request["billType"];//类型
            // CheckNum is evaluated twice; a result of 0 falls back to page 1, and any other
            // result is used as the page number, e.g. 3 gives page 3.
            int PageNum = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);//第几页
            // A CheckNum result of 0 gives the default of 20 rows per page; otherwise the parsed
            // value is used.
            int PageSize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);//每页条数
            sms_materialService mater = new sms_materialService();
            // Passes both the warehouse and the user, so the service can filter bills by either,
            // together with the search text, bill type, date range and paging.
            var RetailsalesBills = mater.GetAgentRetailsalesBills(warehouse, user, Name,billType, startDate, endDate, PageNum, PageSize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(RetailsalesBills), "操作成功", context);
        }
        /// <summary>
        /// 领用获取单据
        /// </summary>
        public void GetAgentPickupBills(HttpContext context)
        {
            // Pickup bill list; unlike GetAgentRetailsalesBills, it has no organization check and
            // no empty-success path, so a missing warehouse always fails.
            string Moblie = context.Request["Moblie"];
            sys_userService userService = new sys_userService();
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", Moblie)
                .AndWhere("IsEnable", 1)
                ) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_warehouseService warehouseService = new sys_warehouseService();
            sys_warehouse warehouse = warehouseService.GetModel(ParamQuery.Instance().Select("A.*")
                    .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                    .AndWhere("B.OrganizeCode", user.OrganizeCode)) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string startDate = context.Request["startDate"];
            string endDate = context.Request["endDate"];
            string Name = context.Request["Name"];//搜索的内容
            string billType = context.Request["billType"];//单据类型
            // Same paging defaults as the sales list: page 1 and 20 rows when CheckNum yields 0.
            int PageNum = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);//第几页
            int PageSize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);//每页条数
            sms_materialService mater = new sms_materialService();
            // The service receives the same argument order as GetAgentRetailsalesBills, so the
            // pickup and sales list queries share one filter and paging contract.
            var PickupBills = mater.GetAgentPickupBills(warehouse, user, Name, billType, startDate, endDate, PageNum, PageSize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(PickupBills), "操作成功", context);
        }
    }
}
