/*
 * Two mall endpoints. VeryCode confirms that an SMS code was successfully sent to a mobile today.
 * AddWorkOrderFromBiHu checks the required fields, then builds a consumer and a work order from
 * the request and passes them to ApplyWorkOrder.
 */
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>Checks the SMS code (code) sent to the mobile today, answering as CheckCode does.</summary>
        protected void VeryCode(HttpContext context)
        {
            string mobile = context.Request["mobile"];
            string code = context.Request["code"];
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(code))
            {
                APIUtility.AjaxFail("0", "手机号码或验证码为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Counts successful sends of this code to this number on the current calendar day,
            // using DateDiff in days; a code sent yesterday counts 0 and fails.
            int sent = new sms_SendMsgService().GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("Moblie", mobile).AndWhere("Code", code)
                .AndWhere("IsSucceed", true).AndWhere("", "DateDiff(dd,SendTime,getdate())=0 ", Cp.SQL));
            if (sent > 0)
            {
                APIUtility.AjaxSuccess("0", "验证成功", context);
            }
            else
            {
                APIUtility.AjaxFail("1", "验证码错误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        /// <summary>
        /// A work order sent by the BiHu platform: the consumer (Name, Mobile, Address), the service
        /// type code (ServiceType), the remark, the wished date (ServiceTime) and BiHu's order
        /// number (OrderNo); filed as a mall after-sales request is.
        /// </summary>
        protected void AddWorkOrderFromBiHu(HttpContext context)
        {
            var req = context.Request;
            // Stops at the first missing or blank field and names it in the message.
            foreach (var field in new[] { "Name", "Mobile", "Address", "ServiceType" })
            {
                if (string.IsNullOrWhiteSpace(req[field]))
                {
                    APIUtility.AjaxFail("0", field + "不可为空", HttpStatusCode.NotAcceptable, context);
                    return;
                }
            }
            // Consumers created from BiHu always get type "1574".
            var user = new sms_Consumer() { Name = req["Name"], Mobile = req["Mobile"], DetailAddress = req["Address"], Type = "1574" };
            var work = new sms_WorkOrder()
            {
                ServiceType = req["ServiceType"],
                Feedback = req["Remark"],
                Source = "BiHu",
                ExpectDate = string.IsNullOrEmpty(req["ServiceTime"]) ? null : req["ServiceTime"]
            };
            int id = sms_MallConsumerMapService.GetInstance().ApplyWorkOrder(user, work, "", "", req["Mobile"], req["Address"], "", req["OrderNo"], "", "");
            // ApplyWorkOrder returns 0 on failure; any other id counts as success.
            if (id == 0)
            {
                APIUtility.AjaxFail("0", "提交工单失败!", HttpStatusCode.ExpectationFailed, context);
            }
            else
            {
                APIUtility.AjaxSuccess("0", "操作成功", context);
            }
        }
    }
}
