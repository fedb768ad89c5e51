/*
 * Handles sales-order API requests by dispatching on apiKey. Plain GET and POST defer to the base
 * handler, and secure GET always answers 501. A secure POST with "SubmitOrder" creates the order
 * from request fields, resolves the worker's organization and home company, and writes a JSON
 * success or failure response.
 */
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using System.Net;
using Newtonsoft.Json;
namespace Bralera.Web.WebAPI.API
{
    public class SaleOrderHandler : BaseHandler
    {
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {

            base.HandleHttpGET(apiKey, context);
        }

        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            base.HandleHttpPOST(apiKey, context);
        }

        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
        }

        /// <summary>
        /// Only "SubmitOrder" is routed; any other key gets a 501 Not Implemented failure.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "SubmitOrder":
                    SubmitOrders(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        public void SubmitOrders(SecureWorker user, HttpContext context)
        {
            var model = new psi_salesOrderGoodsService();
            var WorkOrderID = context.Request["WorkOrderID"];
            var PayBillNo = context.Request["PayBillNo"];
            var PayType = context.Request["PayType"];//付款类型
            var IsUse = context.Request["IsUse"];//是否用户自购
            decimal StoreMoney = CheckDecimal(context.Request["StoreMoney"]);
            // The worker's organization name, looked up by WorkerCode, is used both to find the
            // home company and to build the returned bill.
            var UserDbOrgnazieName = new sms_workerService().GetField<string>(ParamQuery.Instance().Select("OrganizeName").AndWhere("WorkerCode", user.WorkerCode));

            // CreateSalesOrder returns a status code. 0 produces an error response, while 1 and -2
            // both produce the bill as a success.
            int result = model.CreateSalesOrder(WorkOrderID, user.WorkerCode, 0, PayBillNo, PayType, StoreMoney, IsUse);
            ParamUpdate parms = ParamUpdate.Instance();

            // The home-company check runs after CreateSalesOrder, so on this failure path the
            // order-creation call has already been made.
            var CompanyOrgnazieCode = new sys_organizeService().GetHomeCompanyOrgnazie(UserDbOrgnazieName);
            if (CompanyOrgnazieCode == null)
            {
                APIUtility.AjaxFail("0", "工程师信息异常,请确认后再试!", HttpStatusCode.NotAcceptable, context);
                return;
            }

            if (result == 0)
                APIUtility.AjaxFail("0", "系统错误,稍后再试!", HttpStatusCode.NotAcceptable, context);
            else if (result == 1)
            {
                // The bill is serialized to JSON as the success payload.
                var SaleOrderBill = model.CreateBillModel(WorkOrderID, CompanyOrgnazieCode.OrganizeCode.ToString(), UserDbOrgnazieName);

                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(SaleOrderBill), "操作成功！", context);
            }
            else if (result == -2)
            {
                // Same as the result 1 branch.
                var SaleOrderBill = model.CreateBillModel(WorkOrderID, CompanyOrgnazieCode.OrganizeCode.ToString(), UserDbOrgnazieName);

                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(SaleOrderBill), "操作成功！", context);
            }
        }

        #region 工具方法
        /// <summary>
        /// Returns false, so the handler instance is not reported as reusable across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
