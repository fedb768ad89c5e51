/*
 * HTTP handlers for a mall API that read, submit and delete money-storage records. They take form
 * or query values from the request, pass them to the sms_MoneyStorageService and
 * sms_WorkOrderMoneyStorageService services, and write every reply through APIUtility as a success
 * or failure payload. GetMoneyStorage first resolves an organization code, then uses it both for
 * the storage lookup and for the caller's balance, so the lookups must run in that order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Utils;
using System;
using System.Net;
using System.Web;
using Bralera.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class SellTaoCanHandler : Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// Loads the sale money storage for one fixed work order code and returns it serialized.
        /// </summary>
        public void test(HttpContext context)
        {
            object moneyStorage = new sms_MoneyStorageService().GetWorkOrderSaleMoneyStorage("WO-20180227-0069");
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(moneyStorage), "操作成功！", context);
        }

        /// <summary>
        /// Reports the storage list plus the caller's balance, interest and withdrawal flag for the
        /// organization resolved from APPID or, failing that, from the mobile number.
        /// </summary>
        public void GetMoneyStorage(HttpContext context)
        {
            string mobile = context.Request["Mobile"];
            string APPID = context.Request["APPID"];

            var orgSettings = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);
            string Organize = "";
            if(orgSettings!=null)
            {
                Organize = orgSettings.Organize;
            }

            // The consumer search runs only when no merchant setting matched APPID or its Organize
            // was empty.
            if (string.IsNullOrEmpty(Organize))
            {
                // A missing mobile is searched as an empty string, and the four columns are tried
                // in order with the first non-deleted match winning.
                string lookupMobile = mobile ?? "";
                foreach (string column in new[] { "Mobile", "tel", "phone", "SpareMobile" })
                {
                    var user = new sms_ConsumerService().GetDynamic(ParamQuery.Instance()
                    .AndWhere("Deleted", 0)
                        .AndWhere(column, lookupMobile), true);
                    if (user != null)
                    {
                        Organize = user.Organize;
                        break;
                    }
                }
            }
            var moneyStorage = new sms_MoneyStorageService().GetMoneyStorageByWorkerCode(Organize);
            decimal AmountLess = 0,
            Amount = 0,
            InterestsAmount = 0,
            sumAmount = 0;
            string canWithdraw = "0";
            int issales = 0;
            DateTime? date = null;

            // Without a mobile, issales stays 0 and every amount stays 0.
            if (!string.IsNullOrEmpty(mobile))
            {
                issales = 1;
                var data = new sms_MoneyStorageService().GetAmountLess(mobile, Organize);
                if (data != null)
                {
                    AmountLess = data.AmountLess ?? 0;
                    Amount = data.AmountLess ?? 0;
                    InterestsAmount = data.InterestsAmount ?? 0;
                    date = data.AllowWithdrawalDate;

                }

            }
            // A null date or a future date leaves canWithdraw at "0"; a date already passed sets
            // "1".
            if (date != null && date <= DateTime.Now)
            {
                canWithdraw = "1";
            }
            // For example, Amount 100 and InterestsAmount 5 give 105.
            sumAmount = Amount + InterestsAmount;
            var data1 = new
            {
                moneyStorage = moneyStorage,
                AmountLess = sumAmount,
                Amount = Amount,
                InterestsAmount = InterestsAmount,
                sumAmount = sumAmount,
                canWithdraw = canWithdraw,
                issales = issales
            };
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data1, new JsonAllStringConvert()), "操作成功！", context);
        }

        public void SubmitStorage(HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string MoneyStorage = context.Request["MoneyStorage"];
            // The cast throws if the MoneyStorage JSON is not an array.
            JArray JMoneyStorage = (JArray)JsonConvert.DeserializeObject(MoneyStorage);


            int result = new sms_WorkOrderMoneyStorageService().SubmitWorkOrderMoneyStorage(WorkOrderID, JMoneyStorage);

            // Any positive count from the service counts as success; zero or less returns 501.
            if (result > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "工单信息异常!", HttpStatusCode.NotImplemented, context);
            }
        }

        public void DeleteStorage(HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string StorageNo = context.Request["StorageNo"];

            int result = new sms_WorkOrderMoneyStorageService().DeleteWorkOrderMoneyStorage(WorkOrderID, StorageNo);

            // Positive means deleted, zero gets the deletion-error message, and negative gets the
            // work-order message, both with status 500.
            if (result > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else if (result == 0)
            {
                APIUtility.AjaxFail("0", "删除出错!", HttpStatusCode.InternalServerError, context);
            }
            else
            {
                APIUtility.AjaxFail("0", "工单信息异常!", HttpStatusCode.InternalServerError, context);
            }
        }
    }
}
