/*
 * Dispatches web API requests by the apiKey string, overriding the GET and POST handlers of
 * OLBaseHandler. POST passes the context and the AcceptWorkOrder model to one of five methods
 * named after the keys. Any other POST key, and every GET request, gets a Not Implemented reply
 * through APIUtility.
 */
using System.Net;
using System.Web;
using Bralera.Utils;
namespace Bralera.Web.WebAPI.API
{
    public partial class OLFactoryOrderHandler : OLBaseHandler
    {

        #region HTTP请求

        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
           
                // No GET key has a case yet, so every GET request falls through to the default
                // branch.
                switch (apiKey)
                {
                   
                    default:
                        {
                            // 	（在 RFC 2068 中表示尚未实现）不支持请求中请求的功能。
                            APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                        }
                        break;
                }
           
        }

        protected override void HandleHttpPOST(string apiKey, HttpContext context, AcceptWorkOrder model)
        {

                // The match is exact and case-sensitive, because a C# string switch compares
                // ordinally; for example, "createworkorder" would reach the default branch.
                switch (apiKey)
                {

                    /* 生成工单
                     */
                    case "CreateWorkOrder":
                        {
                            CreateWorkOrder(context, model);
                        }
                        break;

                    /* 审核质量简报
                     */
                    case "CheckQualityInform":
                        {
                            CheckQualityInform(context, model);
                        }
                        break;

                    /* 催单处理
                     */
                    case "ReminderOrder":
                        {
                            ReminderOrder(context, model);
                        }
                        break;

                    /* 订单备注处理
                     */
                    case "RemarkOrder":
                        {
                            RemarkOrder(context, model);
                        }
                        break;

                    /* 订单作废处理
                     */
                    case "RepealOrder":
                        {
                            RepealOrder(context, model);
                        }
                        break;

                    // Unknown, empty or null keys end here with HttpStatusCode.NotImplemented
                    // (501) and "0" as the last argument, since a string switch matches no case
                    // for null.
                    default:
                        {
                            // 	（在 RFC 2068 中表示尚未实现）不支持请求中请求的功能。
                            APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                        }
                        break;

                }

        }

        #endregion

    }
}
