/*
 * Two HTTP handlers take a JSON array of refund records from the "data" request field and
 * deserialize it. They reject a null or empty list, record the raw payload through
 * app_error_logService, and pass the list to a service's Refund method. The outcome is reported
 * through APIUtility.OLAjaxReturnInfo. Refund and StorageRefund follow the same steps and differ
 * only in the service they call and the log tag.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Bralera.Core;
using System.Net;
using Newtonsoft.Json;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {


        /// <summary>
        /// Sends the parsed records to psi_salesOrderService.Refund.
        /// </summary>
        protected void Refund(HttpContext context)
        {
            try
            {
            
                // If "data" is missing, ToString on null throws, and the outer catch replies with
                // the full exception text.
                dynamic data= context.Request["data"].ToString();
                int ret = 0;
                var service = new psi_salesOrderService();
                List<psi_SalesRefundKingdee> list = JsonConvert.DeserializeObject<List<psi_SalesRefundKingdee>>(data);
                // The JSON literal null deserializes to null and lands here, while malformed JSON
                // throws and goes to the outer catch.
                if (list == null)
                {
                    Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "金蝶数据解析失败", System.Net.HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (list.Count == 0)
                {
                    Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "没有检测到数据", System.Net.HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // The payload is written before the service call, so it is recorded whether or not
                // the refund succeeds; an exception from this insert is caught by the outer catch.
                int errorCode = (new app_error_logService()).Insert(ParamInsert.Instance().Column("targetpage", "Refund").Column("errortime", DateTime.Now).Column("errorlevel", "").Column("errormessage", data));
                
                try
                {
                    ret = service.Refund(list);
                    // Any count of zero or below is a failure; for example, ret = 0 sends the
                    // failure reply and returns.
                    if (ret <= 0)
                    {
                        APIUtility.OLAjaxReturnInfo("", "生成退款,操作失败!", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                    APIUtility.OLAjaxReturnInfo("", "succeed", 0, context, "Refund");
                }
                catch (Exception ex)
                {
                    // Exceptions from the service reply with only the message, unlike the outer
                    // catch.
                    APIUtility.OLAjaxReturnInfo("", ex.Message, HttpStatusCode.NotImplemented, context, "0");
                }
                
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }




        /// <summary>
        /// Same flow as Refund, but it calls sms_ConsumerPrestoreMapService.Refund and logs under
        /// "StorageRefund".
        /// </summary>
        protected void StorageRefund(HttpContext context)
        {
            try
            {

                dynamic data = context.Request["data"].ToString();
                int ret = 0;
                var service = new sms_ConsumerPrestoreMapService();
                List<psi_SalesRefundKingdee> list = JsonConvert.DeserializeObject<List<psi_SalesRefundKingdee>>(data);
                if (list == null)
                {
                    Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "金蝶数据解析失败", System.Net.HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (list.Count == 0)
                {
                    Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "没有检测到数据", System.Net.HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                int errorCode = (new app_error_logService()).Insert(ParamInsert.Instance().Column("targetpage", "StorageRefund").Column("errortime", DateTime.Now).Column("errorlevel", "").Column("errormessage", data));

                try
                {
                    ret = service.Refund(list);
                    if (ret <= 0)
                    {
                        APIUtility.OLAjaxReturnInfo("", "生成退款,操作失败!", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                    // The success reply carries the same "Refund" tag as Refund's success reply.
                    APIUtility.OLAjaxReturnInfo("", "succeed", 0, context, "Refund");
                }
                catch (Exception ex)
                {
                    APIUtility.OLAjaxReturnInfo("", ex.Message, HttpStatusCode.NotImplemented, context, "0");
                }

            }
            catch (Exception ex)
            {
                // Covers request reading, parsing and logging failures, and replies with
                // ex.ToString().
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
