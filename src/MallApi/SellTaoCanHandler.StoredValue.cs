/*
 * Serves the mall's stored-value requests. Most actions pass the whole request on to a new
 * instance of the technicians' API.SellTaoCanHandler, so that handler's checks and replies apply
 * as they are. Withdrawal listing, balance payment and withdrawal are answered here instead. Each
 * of these checks its one required field, calls a stored-value service and maps the service's
 * result to an APIUtility success or failure. Payment and withdrawal first look up the organize
 * for the request's APPID and pass it to the service.
 */
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// Stored value in the mall. The cases the technicians' SellTaoCanHandler answers as well run its
    /// methods, with the recommending technician of the request (TuiJianWorkerID) as their worker;
    /// withdrawing and paying from the balance are the mall's own.
    /// </summary>
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        /// <summary>
        /// Each access builds a new handler, so no handler is kept between calls here.
        /// </summary>
        private static API.SellTaoCanHandler Technicians => new API.SellTaoCanHandler();

        /// <summary>
        /// A missing TuiJianWorkerID becomes an empty WorkerCode rather than null. Only the code is
        /// set, so the technicians' methods see a worker known by that code alone.
        /// </summary>
        private static SecureWorker Recommender(HttpContext context) => new SecureWorker { WorkerCode = context.Request["TuiJianWorkerID"] ?? "" };

        public void GetConsumerStorageLogList(HttpContext context) => Technicians.GetConsumerStorageLogList(Recommender(context), context);

        public void GetConsumerStorageLog(HttpContext context) => Technicians.GetConsumerStorageLog(Recommender(context), context);

        public void SubmitConsumerStorageLog(HttpContext context) => Technicians.SubmitConsumerStorageLog(Recommender(context), context);

        public void SubmitMicroConsumerStorageLog(HttpContext context) => Technicians.SubmitMicroConsumerStorageLog(Recommender(context), context);

        public void PayMicroConsumerStorageLog(HttpContext context) => Technicians.PayMicroConsumerStorageLog(Recommender(context), context);

        public void GetHistoryCostList(HttpContext context) => Technicians.GetHistoryCostList(Recommender(context), context);

        public void GetComboList(HttpContext context) => Technicians.GetComboList(Recommender(context), context);

        /// <summary>The organize of the merchant's mini program APPID; "" when it is unknown.</summary>
        private static string OrganizeOf(string appId)
        {
            // The settings row is looked up by MerchantNo equal to the APPID. A null APPID is
            // queried as "".
            var settings = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appId ?? ""), true);
            // When no row is found the result is "", and payment and withdrawal pass that on to
            // their service unchanged.
            return settings == null ? "" : (string)settings.Organize;
        }

        /// <summary>
        /// 储值提现记录
        /// </summary>
        public void GetWithdrawalStorageList(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            // Null and empty are both refused with code "0" and status 406 before any query runs.
            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "电话不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var list = new sms_ConsumerStorageLogService().GetWithdrawalStorageList(Mobile);
            // No count is checked, so an empty list is still answered as success.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        /// <summary>
        /// 储值余额支付套餐订单
        /// </summary>
        public void SubmitMicroStoragePay(HttpContext context)
        {
            string orderNum = context.Request["orderNum"];
            if (string.IsNullOrEmpty(orderNum))
            {
                APIUtility.AjaxFail("0", "订单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The result codes are read below: above 0 means paid, 0 means the balance is too low,
            // -2 means already paid, and any other value (such as -1) is reported as a problem
            // with the amount.
            int result = new sms_ConsumerPrestoreMapService().PayOrderFromBalance(orderNum, OrganizeOf(context.Request["APPID"]));
            // The success data is the order number in quotes so that it reads as a JSON string,
            // e.g. A123 becomes "A123". Failures the caller can fix carry code "0" and 406; the
            // others carry "1" and 501.
            if (result > 0)
                APIUtility.AjaxSuccess("\"" + orderNum + "\"", "操作成功", context);
            else if (result == 0)
                APIUtility.AjaxFail("0", "储值余额不足", HttpStatusCode.NotAcceptable, context);
            else if (result == -2)
                APIUtility.AjaxFail("1", "该订单已经支付，请误重新支付", HttpStatusCode.NotImplemented, context);
            else
                APIUtility.AjaxFail("1", "费用金额有问题", HttpStatusCode.NotImplemented, context);
        }

        /// <summary>
        /// 储值提现（到期可提现的余额）
        /// </summary>
        public void SubmitMicroWithdrawalStorage(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "电话不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The service gives the amount withdrawn. Zero or less is reported as nothing to
            // withdraw, so a negative value is not told apart from zero.
            decimal money = new sms_ConsumerPrestoreMapService().WithdrawalStorage(Mobile, OrganizeOf(context.Request["APPID"]));
            if (money > 0)
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(money), "操作成功！", context);
            else
                APIUtility.AjaxFail("0", "暂无可提现的储值", HttpStatusCode.NotAcceptable, context);
        }
    }
}
