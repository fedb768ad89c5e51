/*
 * Routes agent-facing API calls by key. Four overrides of BaseHandler, two that receive a
 * SecureWorker and two that do not, each switch on the apiKey string and pass the HttpContext
 * (plus the worker, when there is one) to a handler method usually named like the key. Keys not
 * listed in a switch get a 501 Not Implemented failure. The handler bodies given here read values
 * from context.Request, call a data service, and write the serialized result back through
 * APIUtility.AjaxSuccess. A location lookup is gated by MaySeeLocation, which lets a caller read
 * his own track or the track of users in organizes he is mapped to look at.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
namespace Bralera.Web.WebAPI.MallApi
{
    /*客户接口*/
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// Read-side keys for a request that comes with a SecureWorker, which is passed on so a
        /// handler can scope its data to user.WorkerCode. Matching is exact and case-sensitive, so
        /// "getpaytype" falls through to the default case.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "GetUserOrganizeMapLookInMap":
                    GetUserOrganizeMapLookInMap(context, user);
                    break;
                case "GetConsumerAdderss":
                    GetConsumerAdderss(context, user);
                    break;
                case "GetPayAccount"://获取支付账户列表
                    GetPayAccount(user, context);
                    break;
                case "GetMenuByRole":
                    GetMenuByRole(context, user);
                    break;
                case "TransfersapplyStatistics":
                    TransfersapplyStatistics(context, user);
                    break;
                case "RetailsalesStatistics":
                    RetailsalesStatistics(context, user);
                    break;
                case "CommissionStatistics":
                    CommissionStatistics(context, user);
                    break;
                case "WorkOrderStatistics":
                    WorkOrderStatistics(context, user);
                    break;
                case "MyDeviceListByNet":
                    MyDeviceListByNet(context, user);
                    break;
                case "GetOrganizeAddress":
                    GetOrganizeAddress(context, user);
                    break;
                case "GetOrganizeAccountByCode":
                    GetOrganizeAccountByCode(context, user);
                    break;
                case "GetOrganizeByCode":
                    GetOrganizeByCode(context, user);
                    break;
                case "GetOrganizeArea":
                    GetOrganizeArea(context, user);
                    break;
                case "GetOrganizeActivity":
                    GetOrganizeActivity(context, user);
                    break;
                case "GetConsumerByCode": //根据用户编码获取客户信息
                    GetConsumerByCode(context, user);
                    break;
                case "GetAnnouncemenList": //获取客户端文章类型
                    GetAnnouncemenList(context, user);
                    break;
                case "GetInvoiceClass":
                    GetInvoiceClass(context, user);
                    break;
                case "ProfitHistory": //分润奖励历史（提现记录）
                    ProfitHistory(context, user);
                    break;
                case "ProfitRecord": //分润奖励明细
                    ProfitRecord(context, user);
                    break;
                case "GetLowerProfitList": //用户下级分成列表
                    GetLowerProfitList(context, user);
                    break;
                case "GetExcitation": //激励政策
                    GetExcitation(context, user);
                    break;
                case "GetAnnouncemensucaiList":
                    GetAnnouncemensucaiList(context, user);
                    break;
                case "GetMarketingCaseSub":
                    GetMarketingCaseSub(context, user);
                    break;
                case "GetMarketingCaseDetail":
                    GetMarketingCaseDetail(context, user);
                    break;
                case "GetMarketingCaseList":
                    GetMarketingCaseList(context, user);
                    break;
                case "GetAnnouncementSub":
                    GetAnnouncementSub(context, user);
                    break;
                case "GetAnnouncemensucaiDetail":
                    GetAnnouncemensucaiDetail(context, user);
                    break;
                case "MyTeamList":
                    MyTeamList(context, user);
                    break;
                case "GetCheckOrganizeList":
                    GetCheckOrganizeList(context, user);
                    break;
                case "GetOrganizeDetailByOrganizeCode":
                    GetOrganizeDetailByOrganizeCode(context, user);
                    break;
                case "MyTeamListByType":
                    MyTeamListByType(context, user);
                    break;
                case "GetAgentLevel":
                    GetAgentLevel(context, user);
                    break;


                case "GetWorkOrderList":
                    GetWorkOrderList(user, context);
                    break;
                case "GetWorkOrderDetail":
                    GetWorkOrderDetail(user, context);
                    break;
                case "GetAgentSign":
                    GetAgentSign(user, context);
                    break;
                case "GetAgentConsumer":
                    GetAgentConsumer(user, context);
                    break;
                case "GetAgentMessage":
                    GetAgentMessage(user, context);
                    break;
                case "GetAgentMessageCount":
                    GetAgentMessageCount(user, context);
                    break;
                case "GetAgentMessageDetail":
                    GetAgentMessageDetail(user, context);
                    break;


                // AuditAgent is also listed in the secure POST switch, so the same method answers
                // either verb.
                case "AuditAgent":
                    AuditAgent(user, context);
                    break;
                case "GetAgentRepairList":
                    GetAgentRepairList(user, context);
                    break;
                case "GetAgentAccount":
                    GetAgentAccount(user, context);
                    break;
                case "GetAgentPerformance":
                    GetAgentPerformance(user, context);
                    break;
                case "StockCheckInConfirm":
                    StockCheckInConfirm(user, context);
                    break;
                case "StockCheckInAudit":
                    StockCheckInAudit(user, context);
                    break;
                case "RecyclingAudit":
                    RecyclingAudit(user, context);
                    break;
                case "SalesAudit":
                    SalesAudit(user, context);
                    break;
                case "SalesBackAudit":
                    SalesBackAudit(user, context);
                    break;
                case "SharePic":
                    SharePic(user, context);
                    break;
                case "GetPendingSettlement":
                    GetPendingSettlement(user, context);
                    break;
                case "GetSettlements":
                    GetSettlements(user, context);
                    break;



                // From here on, most cases pass (user, context) rather than (context, user).
                // HttpContext and SecureWorker are distinct types, so swapping them fails to
                // compile unless an overload with that order exists.
                case "GetAllMaterialList":
                    GetAllMaterialList(user, context);
                    break;
                case "GetDesignerList":
                    GetDesignerList(user, context);
                    break;
                case "GetPlanFilesByConsumerAddressId":
                    GetPlanFilesByConsumerAddressId(user, context);
                    break;
                case "GetDetailConsumer":
                    GetDetailConsumer(user, context);
                    break;
                case "GetSalesOrderMaterialPage":
                    GetSalesOrderMaterialPage(user, context);
                    break;
                case "GetAgentInterestedConsumer":
                    GetAgentInterestedConsumer(user, context);
                    break;
                case "GetDetailInterestedConsumer":
                    GetDetailInterestedConsumer(user, context);
                    break;
                case "GetDetailSalesOrder":
                    GetDetailSalesOrder(user, context);
                    break;
                // This call binds to the (HttpContext, SecureWorker) overload of GetPayType. The
                // anonymous GET switch calls the single-argument overload for the same key, so the
                // key is answered on both routes.
                case "GetPayType":
                    GetPayType(context, user);
                    break;
                case "GetLocationNew":
                    GetLocationNew(context, user);
                    break;
                case "GetUserOnOrOffline":
                    GetUserOnOrOffline(context, user);
                    break;
                case "GetResidenceLocation":
                    GetResidenceLocation(context, user);
                    break;
                // The key is used as it stands and must match the method name exactly.
                case "GetQDDKJL":
                    GetQDDKJL(context, user);
                    break;
                case "GetOrganizeMapLook":
                    GetOrganizeMapLook(context, user);
                    break;
                // The anonymous GET switch also lists this key but calls the (HttpContext)
                // overload. Which one runs depends on which of the two overrides receives the
                // request.
                case "GetIndustryCategories":
                    GetIndustryCategories(user, context);
                    break;
                case "GetSalesOrderList":
                    GetSalesOrderList(user, context);
                    break;
                case "GetAgentDepositConsumer":
                    GetAgentDepositConsumer(user, context);
                    break;
                case "GetCommunity":
                    GetCommunity(context, user);
                    break;
                case "GetIndustryTypeListByUserCode":
                    GetIndustryTypeListByUserCode(user, context);
                    break;
                case "GetSaleDepartment":
                    GetSaleDepartment(user, context);
                    break;
                case "GetMoneyType":
                    GetMoneyType(context, user);
                    break;
                case "GetConsumerMaintain":
                    GetConsumerMaintain(user, context);
                    break;
                case "GetConsumerMaintainDetail":
                    GetConsumerMaintainDetail(user, context);
                    break;
                case "GetInstallMan":
                    GetInstallMan(context, user);
                    break;
                // Any unlisted key gets code "0" with HTTP 501, including one handled only under
                // another verb. For example, CreateCustomer sent as a secure GET lands here,
                // because only the secure POST switch lists it.
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        /// <summary>
        /// Write-side keys for a request that comes with a SecureWorker. As in the GET switch,
        /// there is no fallback for an unknown key other than the default failure.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "UpdateOrganizeAddress":
                    UpdateOrganizeAddress(context, user);
                    break;
                case "SubimtAnnouncemententry": //发表文章/商城/考证
                    SubimtAnnouncemententry(user, context);
                    break;
                case "CreateCustomer":
                    CreateCustomer(user, context);
                    break;
                case "EditDeviceCustomerInfo":
                    EditDeviceCustomerInfo(user, context);
                    break;
                // Same method as the GET case of this key, so both verbs share one code path.
                case "AuditAgent":
                    AuditAgent(user, context);
                    break;
                case "PayAgentWithDraw": //代理商提现
                    PayAgentWithDraw(user, context);
                    break;
                case "UpdateOrganize":
                    UpdateOrganize(user, context);
                    break;
                case "WithDrawMoney"://提交提现申请
                    WithDrawMoney(user, context);
                    break;
                case "WithDrawMoneyPay" ://完成支付宝提现
                    WithDrawMoneyPay(user, context);
                    break;
                case "StockSendAudit":
                    StockSendAudit(user, context);
                    break;
                case "SaleSendAudit":
                    SaleSendAudit(user, context);
                    break;
                case "SaleBackStock":
                    SaleBackStock(user,context);
                    break;

                // This is the worker-aware overload. The anonymous POST switch calls
                // UpLoadMiroImage(context) for the same key.
                case "UpLoadMiroImage":
                    UpLoadMiroImage(user, context);
                    break;
                case "CreateInterestedFollow":
                    CreateInterestedFollow(user, context);
                    break;
                case "EditCustomer":
                    EditCustomer(user, context);
                    break;
                case "CreateCustomerBySeller":
                    CreateCustomerBySeller(user, context);
                    break;
                case "AddPayLog":
                    AddPayLog(user, context);
                    break;
                case "AddHousePic":
                    AddHousePic(user, context);
                    break;
                case "RetailsalesPayLogBindBillNo":
                    RetailsalesPayLogBindBillNo(user, context);
                    break;
                case "DeleteHousePic":
                    DeleteHousePic(user, context);
                    break;
                case "EditCustomerBySeller":
                    EditCustomerBySeller(user, context);
                    break;
                case "SubmitSalesOrder":
                    SubmitSalesOrder(user, context);
                    break;
                case "EditSalesOrder":
                    EditSalesOrder(user, context);
                    break;
                case "UpLoadImageNew":
                    UpLoadImageNew(user, context);
                    break;
                case "CreateInterestedCustomerBySeller":
                    CreateInterestedCustomerBySeller(user, context);
                    break;
                case "EditInterestedCustomerBySeller":
                    EditInterestedCustomerBySeller(user, context);
                    break;
                case "RejectPayLog":
                    RejectPayLog(user, context);
                    break;
                case "SubmitRetailsales":
                    SubmitRetailsales(user, context);
                    break;
                case "PayMicroTaoCanInfoYouSa":
                    PayMicroTaoCanInfoYouSa(user,context);
                    break;
                case "UpdateLocation":
                    UpdateLocation(user, context);
                    break;
                case "EditSubmitSalesOrder":
                    EditSubmitSalesOrder(user, context);
                    break;
                case "CreateInterestedCustomerBySellerFirst":
                    CreateInterestedCustomerBySellerFirst(user, context);
                    break;
                case "CreateDepositCustomerBySeller":
                    CreateDepositCustomerBySeller(user, context);
                    break;
                case "AddConsumerMaintain":
                    AddConsumerMaintain(user, context);
                    break;
                case "CreateConsumerFollow":
                    CreateConsumerFollow(user, context);
                    break;
                // A key listed only in another switch also lands here. For example, GetPayType
                // sent by POST gets the 501 failure.
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }

        }
        /// <summary>
        /// Keys answered without a SecureWorker, so these handlers receive only the HttpContext and
        /// have no worker code to scope by.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "SendVerifyCode":
                    SendVerifyCode(context);
                    break;
                // The key name and the method name differ: PostCode calls PostCodeByAgent. The
                // anonymous POST switch routes the same key, so either verb reaches it.
                case "PostCode":
                    PostCodeByAgent(context);
                    break;
                // GetUserPhone is listed under the anonymous POST switch too.
                case "GetUserPhone":
                    GetUserPhone(context);
                    break;
                // ExpressCompany is routed to GetExpressCompany, one more case where key and
                // method name differ.
                case "ExpressCompany":
                    GetExpressCompany(context);
                    break;
                case "StockBackReason":
                    StockBackReason(context);
                    break;
                case "GetParentWarehouseMaterial":
                    GetParentWarehouseMaterial(context);
                    break;
                case "GetWarehouseMaterial":
                    GetWarehouseMaterial(context);
                    break;
                case "GetAgentWarehouseStock":
                    GetAgentWarehouseStock(context);
                    break;
                case "GetAgentShoppingCart":   //获取购物车信息
                    GetAgentShoppingCart(context);
                    break;
                case "GetBrandList":
                    GetBrandList(context);
                    break;
                case "GetAgentAllTransfers":    //获取所有调拨单信息
                    GetAgentAllTransfers(context);
                    break;
                case "GetAgentBranchTransfers":     //获取本店调拨单信息
                    GetAgentBranchTransfers(context);
                    break;
                case "GetAgentPickupBills":
                    GetAgentPickupBills(context);
                    break;
                case "GetAgentReturnedBills":
                    GetAgentReturnedBills(context);
                    break;
                case "GetAgentBranchReturnedBills":  //退货单
                    GetAgentBranchReturnedBills(context);
                    break;
                case "GetAgentRetailsalesBills": //销售单
                    GetAgentRetailsalesBills(context);
                    break;
                case "GetAgentRetailsalesDetail":  //销售单详细
                    GetAgentRetailsalesDetail(context);
                    break;
                case "GetAgentReturnsDetail":   //退货单详细
                    GetAgentReturnsDetail(context);
                    break;
                case "GetAgentPickupDetail":
                    GetAgentPickupDetail(context);
                    break;
                case "GetAgentTransfersDetail": //调拔单详细
                    GetAgentTransfersDetail(context);
                    break;
                case "GetAgentCheckTransfersDetail":  //盘点详情
                    GetAgentCheckTransfersDetail(context);
                    break;
                case "GetEquipmentList":
                    GetEquipmentList(context);
                    break;
                case "GetOrganize":
                    GetOrganize(context);
                    break;
                case "GetAgentCode":
                    GetAgentCode(context);
                    break;
                case "GetAgentStone":
                    GetAgentStone(context);
                    break;
                case "GetTownTDS":
                    GetTownTDS(context);
                    break;
                case "GetCaoTanList":
                    GetCaoTanList(context);
                    break;
                case "SysCode":
                    SysCode(context);
                    break;
                case "GetIndustryCategories":
                    GetIndustryCategories(context);
                    break;
                case "GetIndustryTypeList":
                    GetIndustryTypeList(context);
                    break;
                // This calls the one-argument GetPayType defined at the end of this class, which
                // reads the PayType code list.
                case "GetPayType":
                    GetPayType(context);
                    break;
                // Same 501 reply as the other switches, with code "0".
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }

        }
        /// <summary>
        /// Anonymous write keys, including the four login keys NetLogin, AuthLogin, ThirdLogin and
        /// RefreshThirdLogin. Because they sit in this switch, they run without a SecureWorker.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                // Single-argument overload, as opposed to the (user, context) call made by the
                // secure POST switch for this key.
                case "UpLoadMiroImage":
                    UpLoadMiroImage(context);
                    break;
                case "PostCode":
                    PostCodeByAgent(context);
                    break;
                case "SubmitOrganize"://提交代理商
                    SubmitOrganize(context);
                    break;
                case "SubmitOrganizeAuthentication"://提交代理商认证信息
                    SubmitOrganizeAuthentication(context);
                    break;
                case "GetUserPhone":
                    GetUserPhone(context);
                    break;
                case "SubmitTransfersapply": //提交调拔申请
                    SubmitTransfersapply(context);
                    break;
                case "SubmitRecycling":   //提交回收申请
                    SubmitRecycling(context);
                    break;
                case "SubmitAgentShoppingCart":  //购物车加减材料数量
                    SubmitAgentShoppingCart(context);
                    break;
                case "CancelRecycling":  //取消回收单
                    CancelRecycling(context);
                    break;
                case "DeleteAgentShoppingCart":  //删除购物车材料
                    DeleteAgentShoppingCart(context);
                    break;
                // The login keys are reachable only by POST; a GET with these keys gets the 501
                // failure.
                case "NetLogin":
                    NetLogin(context);
                    break;
                case "AuthLogin":
                    AuthLogin(context);
                    break;
                case "ThirdLogin":
                    ThirdLogin(context);
                    break;
                case "RefreshThirdLogin":
                    RefreshThirdLogin(context);
                    break;
                case "SubmitRepairSaleMan": //报修提交
                    SubmitRepairSaleMan(context);
                    break;
                case "SubmitPickup":    //提交领用单
                    SubmitPickup(context);
                    break;
                // Unknown anonymous POST keys fail the same way as in the other three switches.
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        //搜索小区
        public void GetCommunity(HttpContext context, SecureWorker user)
        {
            // Searches community names by substring and returns each match's name and code.
            HttpRequest param = context.Request;
            // The community parameter is required: HttpRequest's indexer yields null for an absent
            // key, and Trim would then throw. Each single quote is doubled so the value stays
            // inside the quoted pattern, e.g. A'B becomes A''B.
            var pct = param["community"].Trim().Replace("'", "''");
            // The condition text is built with string.Format into a LIKE '%...%' pattern, so
            // "park" matches any name that contains it anywhere. A blank value after trimming
            // becomes '%%', which matches every non-null name. Only CommunityName and
            // CommunityCode are selected.
            List<object> list = new sys_CommunityService().GetDynamicList(ParamQuery.Instance()
                .Select(@"CommunityName,CommunityCode").AndWhere("", string.Format(" CommunityName like '%{0}%'", pct), Cp.SQL));
            // The list is serialized with JsonAllStringConvert, the serializer used by most
            // responses here, whereas GetUserOnOrOffline uses Newtonsoft directly.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        /// <summary>
        /// Uses no request values. The result depends only on the calling worker's code, so two
        /// callers sending the same request can get different lists.
        /// </summary>
        public void GetUserOrganizeMapLookInMap(HttpContext context, SecureWorker user)
        {
            // Only user.WorkerCode is passed, so the caller cannot name another user here.
            List<object> list = new sys_organizeService().GetUserOrganizeMapLookInMap(user.WorkerCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }


        //查询用户坐标
        public void GetLocationNew(HttpContext context, SecureWorker user)
        {
            // The target worker code comes from the query, unlike GetUserOnOrOffline, which always
            // uses the caller's own code.
            var workerCode = context.Request["workerCode"];
            // start and end are passed to the service as raw strings without any parsing in this
            // method.
            var start = context.Request["start"];
            var end = context.Request["end"];
            // The permission check runs before any location is read. A caller asking about himself
            // passes without a database query.
            if (!MaySeeLocation(user, workerCode))
            {
                // The return after the failure is needed, otherwise the method would go on to
                // query locations and write a second response to the same context.
                APIUtility.AjaxFail("0", "该号码无权限访问，请联系平台核实", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // Only reached when MaySeeLocation is true. The worker code, start and end reach
            // GetLocation exactly as they arrived in the request.
            var result = new sms_workerLocationService().GetLocation(workerCode, start, end);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        /// <summary>The caller's own places, or those of a user in the organizes he may look at on the map.</summary>
        private static bool MaySeeLocation(SecureWorker user, string workerCode)
        {
            // The equality test short-circuits, so the count query runs only for another user's
            // code. The query joins each user to the map-look rows of his organize, keeping rows
            // where the caller is the looker and the target is the user. Example: if the caller
            // has a map-look row for organize O1 and worker W2 belongs to O1, the count is 1 and
            // access is granted. If no such row exists, the count is 0 and access is refused.
            return workerCode == user.WorkerCode || new sys_userService().GetField<int>(ParamQuery.Instance().Select("count(*)")
                .From("sys_user U inner join sys_userOrganizeMapLook A on A.OrganizeCode=U.OrganizeCode")
                .AndWhere("A.UserCode", user.WorkerCode).AndWhere("U.UserCode", workerCode)) > 0;
        }

        //查询当日在线情况
        public void GetUserOnOrOffline(HttpContext context, SecureWorker user)
        {
            // The worker code is always the caller's own, so this endpoint cannot report on
            // another user.
            var workerCode = user.WorkerCode;
            // searchdate is optional text. It picks the day to report, and the current time is the
            // starting value.
            var searchdate = context.Request["searchdate"];
            var date = DateTime.Now;
            // Convert.ToDateTime follows the server's culture, so a value such as "2/3" is read
            // month-first or day-first depending on it. The empty catch swallows any exception, so
            // text that does not parse, such as "abc", leaves date at the current time and no
            // error reaches the caller.
            try
            {
                date = Convert.ToDateTime(searchdate);
            }
            catch (Exception)
            {
            }
            var end = context.Request["end"];
            // Online and offline lists come from two separate queries for the same worker and
            // date.
            var online = new sys_organizeService().GetUserOnLine(workerCode, date);
            var Offline = new sys_organizeService().GetUserOffLine(workerCode, date);
            // Newtonsoft writes a Tuple as an object with properties Item1 to Item4: the online
            // list, its count, the offline list and its count. For example, 3 users online and 2
            // offline give Item2 = 3 and Item4 = 2. The counts are taken from the lists
            // themselves, so they always match the serialized list lengths.
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(new Tuple<List<object>, int, List<object>, int>(online, online.Count, Offline, Offline.Count)), "操作成功", context);
        }
        /// <summary>
        /// Anonymous overload of GetPayType, used by HandleHttpGET. It reads no request values and
        /// needs no worker, so every caller gets the same list.
        /// </summary>
        protected void GetPayType(HttpContext context)
        {
            var codeService = new sys_codeService();
            // Reads the code-table entries of type "PayType", including the value, text and
            // picture fields the method name refers to.
            var list = codeService.GetValueValueTextPicListByType("PayType");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
    }
}
