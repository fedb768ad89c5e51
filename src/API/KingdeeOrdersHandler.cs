/*
 * Answers both GET and POST on this order endpoint with HTTP 501 Not Implemented, overriding the
 * two request entry points of KingdeeBaseHandler.
 */
using System.Web;
using System.Net;
using Bralera.Models;
using static Bralera.Utils.APIUtility;
namespace Bralera.Web.WebAPI.API
{
    public class KingdeeOrdersHandler : KingdeeBaseHandler
    {
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
        }

        /// <summary>
        /// The model and apiKey are ignored, so any posted order gets the same 501 reply.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context, sms_SaleOrder model)
        {
                OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
        }
    }
}
