/*
 * Routes work-order API requests to handler methods by an apiKey string and holds three methods
 * that act on a device serial number. There is one switch for each combination of HTTP verb and
 * login state. The two unauthenticated overrides pass only the HttpContext on, while the two
 * secure overrides also pass along the SecureWorker they receive. Each switch matches the key
 * exactly and case-sensitively, and any key it does not list goes to the matching BaseHandler
 * override. The serial-number methods share one flow: read SerialNum from the request, reject it
 * when null or empty, query a work-order service, then answer through APIUtility.AjaxSuccess or
 * APIUtility.AjaxFail.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 服务工单
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Dispatches GET requests that come with no logged-in worker, so every method called here
        /// gets only the HttpContext and no SecureWorker argument. Matching is by exact string
        /// equality, so "gettimeslotlist" would not reach GetTimeSlotList and would fall to the
        /// base class instead.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            //无需登录接口
            switch (apiKey)
            {
                case "test":
                    // The key "test" is matched like any other key in this switch and needs no
                    // login, since it sits in the unauthenticated GET override.
                    test(context);
                    break;
                case "GetWorkOrderReviceInfo":
                    GetWorkOrderReviceInfo(context);
                    break;
                case "GetTimeSlotList":
                    GetTimeSlotList(context);
                    break;
                case "CreateWorkOrder":
                    // CreateWorkOrder, CreateSalesOutOrder, BackReturnOrder, SetProductCode,
                    // GetDataByParent and GetWorkOrderImage are listed in both unauthenticated
                    // switches. Each of them can therefore be called by either verb, so its inputs
                    // may arrive in a query string or in a form body, and a change to one of these
                    // methods affects both routes.
                    CreateWorkOrder(context);
                    break;
                //生成出库售后工单
                case "CreateSalesOutOrder":
                    CreateSalesOutOrder(context);
                    break;
                //回库售后工单
                case "BackReturnOrder":
                    BackReturnOrder(context);
                    break;
                //设置
                case "SetProductCode":
                    SetProductCode(context);
                    break;
                case "GetDtStatus":
                    // GetDtStatus, ValidateFinishCode, GetBookingTime and the lookups that follow
                    // are reachable only by an unauthenticated GET in this class, not by the
                    // unauthenticated POST switch.
                    GetDtStatus(context);
                    break;
                case "ValidateFinishCode":
                    ValidateFinishCode(context);
                    break;
                case "GetDataByParent":
                    GetDataByParent(context);
                    break;
                case "GetBookingTime":
                    GetBookingTime(context);
                    break;
                case "GetWorkOrderImage":
                    GetWorkOrderImage(context);
                    break;
                //销售单
                case "WorkOrderSeller":
                    WorkOrderSeller(context);
                    break;

                case "WorkOrderFailurePhenomenon":
                    WorkOrderFailurePhenomenon(context);
                    break;
                // 获取维修类别——系统工单
                case "WorkOrderRepairType":
                    // This call takes only the context, while the secure GET switch calls a
                    // WorkOrderRepairType overload that also takes the SecureWorker, so the same
                    // key reaches different methods depending on whether the request is
                    // authenticated.
                    WorkOrderRepairType(context);
                    break;
                // 获取品牌
                case "GetBrandList":
                    // As with WorkOrderRepairType, the secure GET switch routes "GetBrandList" to
                    // a separate overload taking the SecureWorker, so the anonymous and logged-in
                    // versions of this key can behave differently.
                    GetBrandList(context);
                    break;
                // 获取机型
                case "GetEquipmentList":
                    GetEquipmentList(context);
                    break;
                // 获取服务类型
                case "GetServiceTypeList":
                    GetServiceTypeList(context);
                    break;
                default:
                    // Any key not matched above falls back to BaseHandler's GET handling. A key
                    // added here that BaseHandler also handles will be served by this class
                    // instead, because the switch is checked before the base call.
                    base.HandleHttpGET(apiKey, context);
                    break;
            }
        }

        /// <summary>
        /// Dispatches POST requests that come with no logged-in worker. Refund, StorageRefund,
        /// SubmitQuestionAnswer, SubImageToLocal, CheckReturnOrderNum and DeleteOrder appear only
        /// in this switch, so they accept POST but not GET.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            //无需登录接口
            switch (apiKey)
            {
                case "SubmitQuestionAnswer":
                    SubmitQuestionAnswer(context);
                    break;
                case "SubImageToLocal":
                    SubImageToLocal(context);
                    break;
                case "CreateWorkOrder":
                    CreateWorkOrder(context);
                    break;
                // 退款申请
                case "Refund":
                    Refund(context);
                    break;
                case "StorageRefund":
                    StorageRefund(context);
                    break;
                //生成出库售后工单
                case "CreateSalesOutOrder":
                    CreateSalesOutOrder(context);
                    break;
                //回库售后工单
                case "BackReturnOrder":
                    BackReturnOrder(context);
                    break;
                case "CheckReturnOrderNum":
                    CheckReturnOrderNum(context);
                    break;
                case "DeleteOrder":
                    DeleteOrder(context);
                    break;
                case "SetProductCode":
                    SetProductCode(context);
                    break;
                case "GetDataByParent":
                    GetDataByParent(context);
                    break;
                case "GetWorkOrderImage":
                    GetWorkOrderImage(context);
                    break;
                default:
                    // Unlisted POST keys go to BaseHandler, in the same way as in the GET
                    // override.
                    base.HandleHttpPOST(apiKey, context);
                    break;
            }

        }


        /// <summary>
        /// Dispatches POST requests from a logged-in worker, passing the SecureWorker this override
        /// receives as the first argument of every handler. Many keys here, such as
        /// ReceiveWorkOrder, FinishOrder and QRCodePay, are also listed in the secure GET switch
        /// and reach the same method. A change to one of those methods therefore affects both
        /// verbs.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "EditWorkOrderFeeback":
                    EditWorkOrderFeeback(user, context);
                    break;
                case "ReceiveWorkOrder":
                    ReceiveWorkOrder(user, context);
                    break;
                case "DistributeWorker":
                    DistributeWorker(user, context);
                    break;
                case "EditConsumerMobile":
                    EditConsumerMobile(user, context);
                    break;
                case "PausedWorkOrder":
                    PausedWorkOrder(user, context);
                    break;
                case "ReturnWorkOrder":
                    ReturnWorkOrder(user, context);
                    break;
                case "CheckSerialNum":
                    CheckSerialNum(user, context);
                    break;
                case "UpdateSerialNum":
                    UpdateSerialNum(user, context);
                    break;
                case "SubWorkInfoMsg":
                    SubWorkInfoMsg(user, context);
                    break;
                case "SubWorkInfoMsgTest":
                    // The key "SubWorkInfoMsgTest" reaches SubWorkInfoMsgTest here, while the
                    // secure GET switch reaches the same method under the key
                    // "SubWorkInfoMsgHSRTest".
                    SubWorkInfoMsgTest(user, context);
                    break;
                case "CheckMaterialStock":
                    CheckMaterialStock(user, context);
                    break;
                case "SubImage":
                    SubImage(user, context);
                    break;
                case "SubVideo":
                    SubVideo(user, context);
                    break;
                case "SubmitLoactionInfo":
                    SubmitLoactionInfo(user, context);
                    break;
                case "UpdateClientSettle":
                    UpdateClientSettle(user, context);
                    break;
                case "FinishOrder":
                    FinishOrder(user, context);
                    break;
                case "FinishOrderTest":
                    FinishOrderTest(user, context);
                    break;
                case "ApplyRemoteFee":
                    ApplyRemoteFee(user, context);
                    break;
                case "ApplyReDispatch":
                    ApplyReDispatch(user, context);
                    break;
                case "RecoveryPendingApply":
                    RecoveryPendingApply(user, context);
                    break;
                case "SubmitInvoice":
                    SubmitInvoice(user, context);
                    break;
                case "RepairTypeChange":
                    RepairTypeChange(user, context);
                    break;
                case "GenerateCode":
                    GenerateCode(user, context);
                    break;
                case "BreakDownThreeLevel":
                    BreakDownThreeLevel(user, context);
                    break;
                case "CallConsumer":
                    CallConsumer(user, context);
                    break;
                case "SaveFactoryFeedBack":
                    SaveFactoryFeedBack(user, context);
                    break;
                case "SubmitOrder":
                    // The key "SubmitOrder" is served by SubmitOrders. Tracing a route from a
                    // client request has to start from the key string, not from the method name.
                    SubmitOrders(user, context);
                    break;
                case "QRCodePay":
                    QRCodePay(user, context);
                    break;
                case "XYD_QRCodePay":
                    // The key "XYD_QRCodePay" is served by SYRIZO_QRCodePay. Clients send the key,
                    // so the key string has to stay as it is even if the method behind it is
                    // renamed.
                    SYRIZO_QRCodePay(user, context);
                    break;
                case "CashCouponMoney":
                    CashCouponMoney(user, context);
                    break;
                case "GetNearByOrderLocation":
                    GetNearByOrderLocation(user, context);
                    break;
                case "GetNearByWorkersLocation":
                    GetNearByWorkersLocation(user, context);
                    break;
                case "GetTownTDS":
                    GetTownTDS(user, context);
                    break;
                case "GetFinishWorkTypeCount":
                    GetFinishWorkTypeCount(user, context);
                    break;
                case "GetWorkOrderDetail":
                    GetWorkOrderDetail(user, context);
                    break;
                case "DialKeFu":
                    DialKeFu(user, context);
                    break;
                case "CreateWorkOrderByCode":
                    CreateWorkOrderByCode(user, context);
                    break;
                case "AddWorkOrder":
                    // AddWorkOrder, EditDispatch, AddToWorkOrderPool, CancelToWorkOrderPool and
                    // BindQRCode appear only in this secure POST switch.
                    AddWorkOrder(user, context);
                    break;
                case "EditDispatch":
                    EditDispatch(user, context);
                    break;
                case "AddToWorkOrderPool":
                    AddToWorkOrderPool(user, context);
                    break;
                case "CancelToWorkOrderPool":
                    CancelToWorkOrderPool(user, context);
                    break;
                case "BindQRCode":
                    BindQRCode(user, context);
                    break;
                case "CreateOrder":
                    // CreateOrder, defined below, is reachable only by an authenticated POST.
                    CreateOrder(user, context);
                    break;
                default:
                    // Unlisted secure POST keys go to BaseHandler's secure POST handling with the
                    // same user and context.
                    base.HandleSecureHttpPOST(apiKey, user, context);
                    break;
            }
        }

        /// <summary>
        /// Dispatches GET requests from a logged-in worker and holds the largest set of keys. It
        /// mostly covers lists, counts and detail lookups, but it also includes actions such as
        /// ReceiveWorkOrder, ConfirmWorkOrder and RobWorkOrder. The SecureWorker is passed to each
        /// handler, so per-worker filtering happens inside those methods, not in this switch.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {

                case "ReceiveWorkOrder":
                    ReceiveWorkOrder(user, context);
                    break;
                case "GetMaterialContractType":
                    GetMaterialContractType(user, context);
                    break;
                case "DistributeWorker":
                    DistributeWorker(user, context);
                    break;
                case "WorkOrderRepairType":
                    WorkOrderRepairType(user, context);
                    break;
                case "EditConsumerMobile":
                    EditConsumerMobile(user, context);
                    break;
                case "EditWorkOrderFeeback":
                    EditWorkOrderFeeback(user, context);
                    break;
                case "GetConsumerPackage":
                    GetConsumerPackage(user, context);
                    break;
                case "RepairTypeChange":
                    RepairTypeChange(user, context);
                    break;
                case "GetdefaultDistance":
                    GetdefaultDistance(user, context);
                    break;
                case "SubWorkInfoMsg":
                    SubWorkInfoMsg(user, context);
                    break;
                case "SubWorkInfoMsgHSRTest":
                    // The key "SubWorkInfoMsgHSRTest" is served by SubWorkInfoMsgTest, the same
                    // method the secure POST switch reaches under "SubWorkInfoMsgTest".
                    SubWorkInfoMsgTest(user, context);
                    break;
                case "CheckMaterialStock":
                    CheckMaterialStock(user, context);
                    break;
                case "FinishOrder":
                    FinishOrder(user, context);
                    break;
                case "GetWorkOrderMaterial":
                    GetWorkOrderMaterial(user, context);
                    break;
                case "GetWorkOrderProduct":
                    GetWorkOrderProduct(user, context);
                    break;
                case "GetConsumerProduct":
                    GetConsumerProduct(user, context);
                    break;
                case "GetConsumerMaterial":
                    GetConsumerMaterial(user, context); 
                    break;
                case "GetTimeSlot":
                    GetTimeSlot(user, context);
                    break;
                case "GetWorkOrderDetail":
                    GetWorkOrderDetail(user, context);
                    break;
                case "GetPendingReason":
                    GetPendingReason(user, context);
                    break;
                case "GetReturnReason":
                    GetReturnReason(user, context);
                    break;
                case "GetServiceRule":
                    GetServiceRule(user, context);
                    break;
                case "GetPendingApply":
                    GetPendingApply(user, context);
                    break;
                case "GetPendingApplyDetail":
                    GetPendingApplyDetail(user, context);
                    break;
                case "GetWorkOrderLog":
                    GetWorkOrderLog(user, context);
                    break;
                case "GetWorkOrderLogDetail":
                    GetWorkOrderLogDetail(user, context);
                    break;
                case "GetWorkTypeCount":
                    GetWorkTypeCount(user, context);
                    break;
                case "GetWorkTypeCountYuPai":
                    GetWorkTypeCountYuPai(user, context);
                    break;
                case "GetFinishWorkTypeCount":
                    GetFinishWorkTypeCount(user, context);
                    break;
                case "GetDistributeWorkCount":
                    GetDistributeWorkCount(user, context);
                    break;
                case "GetDistributeAgainWorkCount":
                    GetDistributeAgainWorkCount(user, context);
                    break;
                case "GetClerkDistributeWorkCount":
                    GetClerkDistributeWorkCount(user, context);
                    break;
                case "GetClerkDistributeAgainWorkCount":
                    GetClerkDistributeAgainWorkCount(user, context);
                    break;
                case "GetWorkPlan":
                    GetWorkPlan(user, context);
                    break;
                case "GetWorkAppiont":
                    GetWorkAppiont(user, context);
                    break;
                case "ConfirmWorkOrder":
                    ConfirmWorkOrder(user, context);
                    break;
                case "RobWorkOrder":
                    RobWorkOrder(user, context);
                    break;
                case "GetOverTimeWork":
                    GetOverTimeWork(user, context);
                    break;
                case "GetWorkComplete":
                    GetWorkComplete(user, context);
                    break;
                case "GetWorkCompleteByOrganizeCode":
                    GetWorkCompleteByOrganizeCode(user, context);
                    break;
                case "GetWorkForeign":
                    GetWorkForeign(user, context);
                    break;
                case "GetWorkCompleteYuPai":
                    GetWorkCompleteYuPai(user, context);
                    break;
                case "GetWorkCompleteAddressList":
                    GetWorkCompleteAddressList(user, context);
                    break;
                case "GetHistoryWork":
                    GetHistoryWork(user, context);
                    break;
                case "GetHistoryWorkByOrganizeCode":
                    GetHistoryWorkByOrganizeCode(user, context);
                    break;
                case "GetCompleteWork":
                    GetCompleteWork(user, context);
                    break;
                case "GetPendingWork":
                    GetPendingWork(user, context);
                    break;
                case "GetBackWork":
                    GetBackWork(user, context);
                    break;
                case "GetPendingSettlement":
                    GetPendingSettlement(user, context);
                    break;
                case "GetSettlements":
                    GetSettlements(user, context);
                    break;
                case "GetSettlementsDetail":
                    GetSettlementsDetail(user, context);
                    break;
                case "GetPayList":
                    GetPayList(user, context);
                    break;
                case "payNowPC":
                    // Here the switch writes payNowPC's return value to the response itself. It is
                    // the only case in these four switches that uses a method's return value; the
                    // other handlers produce their own output.
                    context.Response.Write(payNowPC(user, context));
                    break;
                case "GetWorkOrderListCondition":
                    GetWorkOrderListCondition(user, context);
                    break;
                case "GetWorkOrderPayStatus":
                    GetWorkOrderPayStatus(user, context);
                    break;
                case "GetWorkOrderGetFeeItem":
                    GetWorkOrderGetFeeItem(user, context);
                    break;
                case "GetFaultList":
                    GetFaultList(user, context);
                    break;
                case "GetDistributeOrder":
                    GetDistributeOrder(user, context);
                    break;
                case "GetDistributeOrderAgain":
                    GetDistributeOrderAgain(user, context);
                    break;
                case "GetClerkDistributeOrder":
                    GetClerkDistributeOrder(user, context);
                    break;
                case "GetClerkDistributeOrderAgain":
                    GetClerkDistributeOrderAgain(user, context);
                    break;
                case "GetForeignDistributeOrder":
                    GetForeignDistributeOrder(user, context);
                    break;
                case "SearchWorkOrder":
                    SearchWorkOrder(user, context);
                    break;
                case "ServiceSearchWorkOrder":
                    ServiceSearchWorkOrder(user, context);
                    break;
                case "GetWorkOrderSettleDemo":
                    GetWorkOrderSettleDemo(user, context);
                    break;
                case "GetStaticDistributeData":
                    GetStaticDistributeData(user, context);
                    break;
                case "GetReturningData":
                    GetReturningData(user, context);
                    break;
                case "GetFinishReseaon":
                    GetFinishReseaon(user, context);
                    break;
                case "GetDiscount":
                    GetDiscount(user, context);
                    break;
                case "GetPayType":
                    GetPayType(user, context);
                    break;
                case "GenerateCode":
                    GenerateCode(user, context);
                    break;
                case "BreakDownThreeLevel":
                    BreakDownThreeLevel(user, context);
                    break;
                case "CallConsumer":
                    CallConsumer(user, context);
                    break;
                case "QRCodePay":
                    QRCodePay(user, context);
                    break;
                case "GetIsPay":
                    GetIsPay(user, context);
                    break;
                case "CashCouponMoney":
                    CashCouponMoney(user, context);
                    break;
                case "GetNearByOrderLocation":
                    GetNearByOrderLocation(user, context);
                    break;
                case "GetNearByWorkersLocation":
                    GetNearByWorkersLocation(user, context);
                    break;
                case "GetTownTDS":
                    GetTownTDS(user, context);
                    break;
                case "CreateWorkOrderByCode":
                    CreateWorkOrderByCode(user, context);
                    break;
                case "GetClientSaveShow":
                    GetClientSaveShow(user, context);
                    break;
                case "GetPhoneTag":
                    GetPhoneTag(user, context);
                    break;
                case "GetWXRepairList":
                    GetWXRepairList(user, context);
                    break;
                case "GetIndustryTypeListByUserCode":
                    GetIndustryTypeListByUserCode(user, context);
                    break;
                case "WorkOrderSysCode":
                    WorkOrderSysCode(user, context);
                    break;
                case "GetSalesOrderMaterialPage":
                    GetSalesOrderMaterialPage(user, context);
                    break;
                case "GetDispatchWorkerInfo":
                    GetDispatchWorkerInfo(user, context);
                    break;
                // 获取师傅列表
                case "GetWorkerList":
                    GetWorkerList(user, context);
                    break;
                // 获取服务点列表
                case "GetServicePointByKeyWords":
                    GetServicePointByKeyWords(user, context);
                    break;
                // 获取客户信息
                case "GetConsumerInfoByMobile":
                    GetConsumerInfoByMobile(user, context);
                    break;
                // 获取客户信息
                case "GetConsumerInfoByConsumerID":
                    GetConsumerInfoByConsumerID(user, context);
                    break;
                // 获取品牌
                case "GetBrandList":
                    GetBrandList(user, context);
                    break;
                // 微信维修信息
                case "WXMaintainInfo":
                    WXMaintainInfo(user, context);
                    break;
                // 获取工单统计信息
                case "WorkOrderStatistics":
                    // Note the argument order: WorkOrderStatistics takes the context first and the
                    // user second, the reverse of the other handlers here.
                    WorkOrderStatistics(context, user);
                    break;
                // 获取工单统计信息
                case "WorkOrderStatisticsThird":
                    // WorkOrderStatisticsThird also takes the context before the user.
                    WorkOrderStatisticsThird(context,user);
                    break;
                // 微信维修列表
                case "WXRepairInfo":
                    WXRepairInfo(user, context);
                    break;
                // 获取技术对应的工单费用
                case "GetWorkOrderFee":
                    GetWorkOrderFee(user, context);
                    break;
                case "GetWorkOrderBySerialNum":
                    // The two serial-number lookups below are reachable only by an authenticated
                    // GET. CreateOrder, which uses the same service pattern on a different table,
                    // is reachable only by an authenticated POST.
                    GetWorkOrderBySerialNum(user, context);
                    break;
                case "GetWorkOrderDetailBySerialNumAndAddWorkOrder":
                    GetWorkOrderDetailBySerialNumAndAddWorkOrder(user, context);
                    break;
                default:
                    // Unlisted secure GET keys go to BaseHandler's secure GET handling with the
                    // same user and context.
                    base.HandleSecureHttpGET(apiKey, user, context);
                    break;
            }
        }

        /// <summary>
        /// 根据序列号获取工单
        /// </summary>
        public void GetWorkOrderBySerialNum(SecureWorker user, HttpContext context)
        {
            // HttpRequest's indexer looks the name up in the query string, form, cookies and
            // server variables in turn, so SerialNum may be sent as a query parameter or as a form
            // field.
            string SerialNum = context.Request["SerialNum"];
            // Both a missing parameter (null) and an empty value are rejected here; a value of
            // only spaces is not empty and goes on to the query.
            if (string.IsNullOrEmpty(SerialNum))
            {
                // Failures in this file all use the code "0" with HTTP 406 NotAcceptable, and the
                // return ends the request before any database work.
                APIUtility.AjaxFail("0", "序列号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            sms_WorkOrderService service = new sms_WorkOrderService();
            // Every sms_workorder row whose devicecode equals SerialNum is returned, with no
            // deleted-row filter. sys_code is joined twice, once for repairtype and once for
            // status, and sms_worker is matched on workerid against workercode. Because all joins
            // are left joins, a work order with no matching code or worker still appears, with a
            // null repairtypeName, statusName or WorkerName. For example, an order whose workerid
            // has no sms_worker row comes back with its workerid set and WorkerName null.
            List<dynamic> models = service.GetDynamicList(ParamQuery.Instance().Select("a.workorderid,a.repairtype,d.text as repairtypeName,a.status,b.text as statusName,a.workerid,c.WorkerName, a.createdate,a.Feedback,a.WorkerRemark").From("sms_workorder a left join sys_code d on a.repairtype=d.code left join sys_code b on a.status=b.code left join sms_worker c on a.workerid=c.workercode").AndWhere("devicecode", SerialNum));
            // A serial number with no matching work orders is not treated as an error. The empty
            // list is serialized and sent as a success.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(models), "操作成功", context);
        }
        /// <summary>
        /// 客户/师傅微信创建售后工单
        /// </summary>
        public void CreateOrder(SecureWorker user, HttpContext context)
        {
            string SerialNum = context.Request["SerialNum"];

            // ServiceType is not checked. When absent it is passed on as null, and what that means
            // is left to the service call further down.
            string ServiceType = context.Request["ServiceType"];
            if (string.IsNullOrEmpty(SerialNum))
            {
                APIUtility.AjaxFail("0", "序列号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            gc_WorkOrderService service = new gc_WorkOrderService();
            // This query only decides whether the device is known. It selects just WorkOrderID
            // because only the count is used. Rows flagged Deleted are excluded, so a device whose
            // every gc_WorkOrder row is deleted gets the not-in-system failure below.
            List<gc_WorkOrder> models = service.GetModelList(ParamQuery.Instance().Select("WorkOrderID").AndWhere("DeviceNo", SerialNum).AndWhere("Deleted", 0));
            // Count() here is the LINQ extension on the list, which for a List returns its Count
            // property.
            if (models.Count() == 0)
            {
                APIUtility.AjaxFail("0", "不存在此序列码，该设备未被纳入系统内！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            else
            {
                // The service call does the detail lookup and the creation in one step, taking the
                // serial number, service type and current worker. This handler reads the outcome
                // only from the returned model's WorkOrderID and Remark fields.
                gc_WorkOrder model = service.GetWorkOrderDetailBySerialNumAndAddWorkOrder(SerialNum, ServiceType, user);
                // A non-empty WorkOrderID marks success and the whole model is sent back.
                // Otherwise Remark is used as the failure message. For example, a model with
                // WorkOrderID "" and Remark "x" produces AjaxFail("0", "x", 406).
                if (!string.IsNullOrEmpty(model.WorkOrderID))
                {
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功！", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", model.Remark, System.Net.HttpStatusCode.NotAcceptable, context);
                }
            }

        }
        /// <summary>
        /// 根据序列号获取工单
        /// </summary>
        public void GetWorkOrderDetailBySerialNumAndAddWorkOrder(SecureWorker user, HttpContext context)
        {
            string SerialNum = context.Request["SerialNum"];
            // ServiceType is read the same way as in CreateOrder and may likewise be null.
            string ServiceType = context.Request["ServiceType"];
            // The same null-or-empty guard and 406 response as in the two methods above.
            if (string.IsNullOrEmpty(SerialNum))
            {
                APIUtility.AjaxFail("0", "序列号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            sms_WorkOrderService service = new sms_WorkOrderService();
            // Unlike CreateOrder, this existence check runs on sms_WorkOrder by DeviceCode and
            // applies no Deleted filter. The two methods can therefore disagree on whether a
            // serial number is known.
            List<sms_WorkOrder> models = service.GetModelList(ParamQuery.Instance().Select("WorkOrderID").AndWhere("DeviceCode", SerialNum));
            if (models.Count() == 0)
            {
                APIUtility.AjaxFail("0", "不存在此序列码，该设备未被纳入系统内！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            else
            {
                // The sms_WorkOrderService overload receives the same three arguments as the
                // gc_WorkOrderService call in CreateOrder. Its model is interpreted the same way:
                // a non-empty WorkOrderID means success, and otherwise Remark carries the reason.
                sms_WorkOrder model = service.GetWorkOrderDetailBySerialNumAndAddWorkOrder(SerialNum, ServiceType, user);
                if (!string.IsNullOrEmpty(model.WorkOrderID))
                {
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功！", context);
                }
                else
                {
                    // Remark becomes the client-facing message, so whatever text the service puts
                    // there is shown to the caller as is.
                    APIUtility.AjaxFail("0", model.Remark, System.Net.HttpStatusCode.NotAcceptable, context);
                }
            }

        }
    }
    
}
