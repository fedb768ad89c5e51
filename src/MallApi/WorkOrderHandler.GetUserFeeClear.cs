/*
 * Looks up fee-clear data for the request's id via the work-order service and writes it back as a
 * JSON success response.
 */
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 工单服务接口
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        protected void GetUserFeeClear(HttpContext context)
        {
            // HttpRequest's indexer searches query string, form, cookies and server variables,
            // giving null when absent; the value is passed on as is.
            string id = context.Request["id"];
           
            var data = new sms_WorkOrderService().GetUserFeeClear(id);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
              

        }
    }
}
