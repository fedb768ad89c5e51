/*
 * Routes mall API requests to work-order, repair, invoice, coupon, consumer and service-point
 * handlers of this partial class, choosing the handler by the apiKey string, and also builds a
 * small service statistics payload. GET accepts the full set of keys. POST accepts only eight
 * keys, and each of them is also reachable by GET. A key that the current verb's switch does not
 * match produces a failure response with HTTP status 501. The sign value from the base class is
 * forwarded only to handlers whose signature takes it, and GetServiceStatic answers with two table
 * row counts serialized as JSON.
 */
using System.Web;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>
        /// Overrides the GET hook of MallBaseHandler. The matched handler receives the HttpContext
        /// and this method returns nothing, so each branch runs exactly one handler and then leaves
        /// the switch.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            // String switch matching is ordinal and case-sensitive. For example,
            // "getworkorderlist" does not match "GetWorkOrderList" and falls to the default
            // branch.
            switch (apiKey)
            {
                // Handlers in this first block receive sign along with context.
                case "ApplyService":
                    ApplyService(context, sign);
                    break;
                case "GetWorkOrderList":
                    GetWorkOrderList(context, sign);
                    break;
                case "GetWXReportServiceList":
                    GetWXReportServiceList(context, sign);
                    break;
                case "GetNewWXReportServiceList":
                    GetNewWXReportServiceList(context, sign);
                    break;
                case "GetWorkOrderStatus":
                    GetWorkOrderStatus(context, sign);
                    break;
                case "GetInVoiceWorkOrderListByMobile":
                    GetInVoiceWorkOrderListByMobile(context, sign);
                    break;
                case "GetWorkOrderDetail":
                    GetWorkOrderDetail(context, sign);
                    break;
                case "GetWorkOrderProgress":
                    GetWorkOrderProgress(context, sign);
                    break;
                case "GetWorkerInfo":
                    GetWorkerInfo(context, sign);
                    break;
                case "SubmitAppraise":
                    SubmitAppraise(context, sign);
                    break;
                case "SubmitAppraiseWeiXin":
                    SubmitAppraiseWeiXin(context, sign);
                    break;
                // From here on, most handlers get only context. Later, sign is passed again only
                // for a few keys such as GetUserWorkOrderList, GetWorkOrderServiceType and
                // GetServicePoint.
                case "SendVerifyCode":
                    SendVerifyCode(context);
                    break;
                case "CheckCode":
                    CheckCode(context);
                    break;
                case "CheckEvaluation":
                    CheckEvaluation(context);
                    break;
                case "GetShopCouponList":
                    GetShopCouponList(context);
                    break;
                case "SubmitRepair":
                    SubmitRepair(context);
                    break;
                case "SubmitOrder":
                    SubmitOrder(context);
                    break;
                case "SubmitRepairSaleMan":
                    SubmitRepairSaleMan(context);
                    break;

                case "GetRepair":
                    GetRepair(context);
                    break;
                case "GetNewId":
                    GetNewId(context);
                    break;
                case "UpdateImage":
                    UpdateImage(context);
                    break;

                case "UpLoadMiroImage":
                    UpLoadMiroImage(context);
                    break;
                case "UpLoadSignImage":
                    UpLoadSignImage(context);
                    break;
                case "GetUserFeeClear":
                    GetUserFeeClear(context);
                    break;
                case "UrgentOrder":
                    UrgentOrder(context);
                    break;
                case "GetWorkOrderTypeCount":
                    GetWorkOrderTypeCount(context);
                    break;
                case "GetMuiPickerAddress":
                    GetMuiPickerAddress(context);
                    break;
                case "GetMuiPickerAddressToFujian":
                    GetMuiPickerAddressToFujian(context);
                    break;
                case "GetConsumerDemand":
                    GetConsumerDemand(context);
                    break;
                case "GetConsumerDemandList":
                    GetConsumerDemandList(context);
                    break;
                case "GetWorkerByName":
                    GetWorkerByName(context);
                    break;
                case "GetMaintainFees":
                    GetMaintainFees(context);
                    break;
                case "SubmitReplacementWarranty":
                    SubmitReplacementWarranty(context);
                    break;
                case "SubmitWXInvoice":
                    SubmitWXInvoice(context);
                    break;
                case "GetMyInvoice":
                    GetMyInvoice(context);
                    break;
                case "VeryCode":
                    VeryCode(context);
                    break;
                case "GetConsumerQRCode":
                    GetConsumerQRCode(context);
                    break;
                case "GetShareUrlCode":
                    GetShareUrlCode(context);
                    break;
                case "GetRecommendIndex":
                    GetRecommendIndex(context);
                    break;

                case "GetConsumerList":
                    GetConsumerList(context);
                    break;
                case "GetOrderList":
                    GetOrderList(context);
                    break;

                case "AddWorkOrderFromBiHu":
                    AddWorkOrderFromBiHu(context);
                    break;
                case "GetCustomInfoByPhone":
                    GetCustomInfoByPhone(context);
                    break;
                case "GetWXRepairList":
                    GetWXRepairList(context);
                    break;
                case "GetUserWorkOrderList":
                    GetUserWorkOrderList(context, sign);
                    break;
                case "GetWorkOrderServiceType":
                    GetWorkOrderServiceType(context, sign);
                    break;
                case "SubmitOrderCoupon":
                    SubmitOrderCoupon(context);
                    break;
                case "GetUserWorkOrderNumberInfo":
                    GetUserWorkOrderNumberInfo(context, sign);
                    break;
                case "GetWorkOrderServiceReportInfo":
                    GetWorkOrderServiceReportInfo(context, sign);
                    break;
                case "GetServicePoint":
                    GetServicePoint(context, sign);
                    break;
                case "GetServiceStatic":
                    GetServiceStatic(context, sign);
                    break;
                case "UserGetCoupon":
                    UserGetCoupon(context);
                    break;
                case "GetServicePointDetail":
                    GetServicePointDetail(context, sign);
                    break;
                case "GetServiceStandardFee":
                    GetServiceStandardFee(context, sign);
                    break;
                default:
                    // Unmatched keys get a failure with code "0", the text "Not Implemented!" and
                    // status 501, rather than an exception.
                    APIUtility.AjaxFail("0", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented,
                        context);
                    break;
            }
        }

        /// <summary>
        /// Overrides the POST hook with a much smaller routing table than GET.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context, string sign)
        {
            // A POST carrying a key served only under GET, such as "GetWorkOrderList", is not
            // listed here and ends in the 501 default branch. Adding a POST route means adding a
            // case to this switch.
            switch (apiKey)
            {
                // None of the eight POST handlers takes sign, so the sign argument is not used on
                // this path.
                case "SubmitOrder":
                    SubmitOrder(context);
                    break;
                case "UserGetCoupon":
                    UserGetCoupon(context);
                    break;
                case "SubmitOrderCoupon":
                    SubmitOrderCoupon(context);
                    break;
                case "GetShareUrlCode":
                    GetShareUrlCode(context);
                    break;
                case "GetConsumerQRCode":
                    GetConsumerQRCode(context);
                    break;
                case "GetRecommendIndex":
                    GetRecommendIndex(context);
                    break;

                case "GetConsumerList":
                    GetConsumerList(context);
                    break;
                case "GetOrderList":
                    GetOrderList(context);
                    break;
                default:
                    // Same failure response as the GET default, so clients see identical output
                    // for any unsupported key on either verb.
                    APIUtility.AjaxFail("0", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented,
                        context);
                    break;
            }
        }
        /// <summary>
        /// 服务点公示统计信息获取
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetServiceStatic(HttpContext context, string sign)
        {
            // One database context object serves both count queries below.
            var dbObj = Core.Db.Context();
            // Counts every row of sms_Worker with no filter. QuerySingle<int> reads the single
            // scalar that count(*) returns.
            int servicercount = dbObj.Sql("select count(*) from  sms_Worker ").QuerySingle<int>();
            // This second count is taken from sms_WorkOrder, again with no filter, and it is
            // reported under the key servicepointcount.
            int servicepointcount= dbObj.Sql("select count(*) from  sms_WorkOrder ").QuerySingle<int>();
            // The anonymous object's property names become the JSON field names. For example, with
            // 12 worker rows and 340 work-order rows, the payload carries servicercount from 12
            // and servicepointcount from 340. The serialized string is passed to AjaxSuccess
            // together with the message "操作成功".
            APIUtility.AjaxSuccess(Utils.JsonAllStringConvert.SerializeObject(new {servicercount,servicepointcount}), "操作成功", context);
        }
    }
}
