/*
 * Returns a page of work orders awaiting settlement for the calling worker as a JSON success
 * response. Paging and date filters are read from the request, with defaults. The worker's
 * organization is then looked up to choose the query: station leaders at net points of type 02 or
 * 03 get their organization's orders, and everyone else gets their own.
 */
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using System.Web;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取待结算工单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetPendingSettlement(SecureWorker user, HttpContext context)
        {
            sms_WorkOrderService ws = new sms_WorkOrderService();
            // 默认页面大小
            int pageSize = 20;
            int pageNum = 1;
            // A zero result from CheckNum keeps the default, so a request without usable paging
            // gets page 1 of 20.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            // Missing date filters fall back to "finishtime" and "thismonth"; ServiceType is
            // passed on as received, even when null.
            string dateSelect = context.Request["DateSelect"] == null ? "finishtime" : context.Request["DateSelect"].ToString();
            string dateMonth = context.Request["DateMonth"] == null ? "thismonth" : context.Request["DateMonth"].ToString();
            string serviceType = context.Request["ServiceType"];

            // Joins the worker to its organization via OrganizeName = OrganizeCode and adds the
            // worker's IsStationLeader flag.
            var userOrg = new sys_organizeService().GetDynamic(ParamQuery.Instance()
                .Select("b.*,a.IsStationLeader")
                .From("sms_worker a left join sys_organize b on a.OrganizeName=b.OrganizeCode")
                .AndWhere("a.WorkerCode", user.WorkerCode), true);
            // A worker with no joined row, or another net point type, skips leader handling.
            if (userOrg != null && (userOrg.NetPointType == "02" || userOrg.NetPointType == "03"))
            {
                if (userOrg.IsStationLeader != null && userOrg.IsStationLeader)
                {
                    // Queries by the organization code rather than the worker code.
                    var result = ws.GeLeadertPendingSettlement(userOrg.OrganizeCode, serviceType, dateSelect, dateMonth, pageSize, pageNum);
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
                }
                else
                {
                    var result = ws.GetPendingSettlement(user.WorkerCode, serviceType, dateSelect, dateMonth, pageSize, pageNum);
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
                }
            }
            else
            {
                // Same per-worker query as the non-leader branch above.
                var result = ws.GetPendingSettlement(user.WorkerCode, serviceType, dateSelect, dateMonth, pageSize, pageNum);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
            }
        }
    }
}
