/*
 * Maps API keys from plain GET, authenticated GET and authenticated POST requests to handlers that
 * read, save or delete the money storage entries of work orders. Each handler calls a new instance
 * of a money storage service and writes the result or an error through APIUtility. Any key not
 * matched here falls through to the BaseHandler implementation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Web;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public class SellRegulationHandler : BaseHandler
    {
        /// <summary>
        /// Only the key "test" is handled without authentication; every other key goes to the base
        /// class.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "test":
                    test(context);
                    break;
                default:
                    base.HandleHttpGET(apiKey, context);
                    break;
            }
        }

        /// <summary>
        /// Authenticated GET requests arrive with the resolved SecureWorker; only "GetMoneyStorage"
        /// is handled here.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "GetMoneyStorage":
                    GetMoneyStorage(user,context);
                    break;
                default:
                    base.HandleSecureHttpGET(apiKey, user, context);
                    break;
            }
        }

        /// <summary>
        /// Authenticated POST keys "SubmitStorage" and "DeleteStorage" are handled here; anything
        /// else is delegated.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "SubmitStorage":
                    SubmitStorage(user, context);
                    break;
                case "DeleteStorage":
                    DeleteStorage(user, context);
                    break;
                default:
                    base.HandleSecureHttpPOST(apiKey, user, context);
                    break;
            }
        }

        #region 测试

        /// <summary>
        /// Always looks up the same hard-coded work order ID, so the response never depends on
        /// request input.
        /// </summary>
        public void test(HttpContext context)
        {

            string WorkOrderID = "WO-20180227-0069";
            var data = new sms_MoneyStorageService().GetWorkOrderSaleMoneyStorage(WorkOrderID);

            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);

        }
        #endregion
        #region 获取项目

        public void GetMoneyStorage(SecureWorker user, HttpContext context)
        {
            // The worker code argument is passed as null rather than taken from user.
            var packageList = new sms_MoneyStorageService().GetMoneyStorageByWorkerCode(null);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(packageList), "操作成功！", context);

        }
        #endregion

        #region 金额保存

        public void SubmitStorage(SecureWorker user, HttpContext context)
        {
            var WorkOrderID = context.Request["WorkOrderID"]; 
            var MoneyStorage = context.Request["MoneyStorage"];
            // MoneyStorage must be a JSON array; a JSON object makes this cast throw
            // InvalidCastException, and a missing parameter makes DeserializeObject throw.
            JArray jsonArr = (JArray)JsonConvert.DeserializeObject(MoneyStorage);
            int row = new sms_WorkOrderMoneyStorageService().SubmitWorkOrderMoneyStorage(WorkOrderID, jsonArr);
            // Any positive row count from the service is reported as success; zero or less returns
            // HTTP 501.
            if (row > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "工单信息异常!", HttpStatusCode.NotImplemented, context);
            }

        }
        #endregion

        #region 金额删除

        public void DeleteStorage(SecureWorker user, HttpContext context)
        {

            var WorkOrderID = context.Request["WorkOrderID"];
            var StorageNo = context.Request["StorageNo"];
            int row = new sms_WorkOrderMoneyStorageService().DeleteWorkOrderMoneyStorage(WorkOrderID, StorageNo);
            // Positive rows mean success, zero gives the "delete error" message and a negative
            // value gives the work order message, both with HTTP 500.
            if (row > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else if (row == 0)
            {
                APIUtility.AjaxFail("0", "删除出错!", HttpStatusCode.InternalServerError, context);
            }
            else
            {
                APIUtility.AjaxFail("0", "工单信息异常!", HttpStatusCode.InternalServerError, context);
            }
        }
        #endregion
    }

   }
