/*
 * Serves worker-facing API actions on the partial WorkerHandler class: the points rule, the
 * current point balance with its exchange ratio, paged point history, and order statistics. Each
 * action reads the worker's code from the SecureWorker argument and queries a service. It writes
 * its JSON reply to the HttpContext through APIUtility.AjaxSuccess or AjaxFail.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// WorkerHandler 的摘要说明
    /// </summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 小休币规则
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetIntegralRule(SecureWorker user, HttpContext context)
        {
            var num = new sys_codeService().GetIntegralRule();
            // An empty rule value is answered with a NotAcceptable failure instead of a rule
            // payload.
            if (num == "")
            {
                APIUtility.AjaxFail("0", "签到规则暂未确定", System.Net.HttpStatusCode.NotAcceptable, context);
            }
            else
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { sign = num, name = "", messge = "1000小休币等于1元，可以使用小休币进行年费支付金额抵扣。" }), "操作成功", context);
        }


        /// <summary>
        /// 小休币分值兑换比
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetIntegralRuleRadio(SecureWorker user, HttpContext context)
        {
            var workerIntegral = new sms_workerService().GetWorkerModel(user.WorkerCode);
            if (workerIntegral == null)
            {
                APIUtility.AjaxFail("0", "师傅信息不存在或登录失效，请重新操作", System.Net.HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                // The ratio of 100 is fixed here and is not read from sys_codeService. It matches
                // the message text below.
                var workerCodeNum = 100;//分值比率
                // A null point balance is reported as 0, so a worker with no points yet gets 0
                // rather than an error.
                var workerIntegralCount = (decimal)(workerIntegral.WorkerPoints ?? 0);//积分当前值
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { workerIntegralCount = workerIntegralCount, workerCodeNum = workerCodeNum, messge = "100小休币等于1元，可以使用小休币进行年费支付金额抵扣。" }), "操作成功", context);
            }
        }

        /// <summary>
        /// 师傅小休币列表，区分分页接口
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetIntegralList(SecureWorker user, HttpContext context)
        {
            var p_workercode = user.WorkerCode;
            // A CheckNum result of 0 selects the default. For example, pageSize absent gives 20
            // rows per page, and pageNum absent gives page 1.
            var sea_pageSize = CheckNum(context.Request["pageSize"]) == 0 ? 20 : CheckNum(context.Request["pageSize"]);//每页条数
            var sea_pageNow = CheckNum(context.Request["pageNum"]) == 0 ? 1 : CheckNum(context.Request["pageNum"]);//页码号
            var workerInfo = new sms_workerService().GetWorkerModel(user.WorkerCode);
            if (workerInfo == null)
            {
                // An unknown worker gets an empty success reply, not a failure, unlike
                // GetIntegralRuleRadio.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { rows = new List<object>(), total = 0 }), "操作成功", context);
            }
            else
            {
                // Only the time, description and point change columns are read, for this worker's
                // history rows whose DeleteFlag is 0.
                ParamQuery query = ParamQuery.Instance()
                  .Select("Intime,Description,DoJiFen")
                 .AndWhere("DeleteFlag", 0)
                .AndWhere("InAcc", workerInfo.WorkerCode);
                var table = new sms_ConsumerIntegralHistoryService().GetDynamicListWithPaging(query.Paging(sea_pageNow, sea_pageSize).OrderBy("Intime desc"));
                // Each row's Intime is rewritten to a date-only string, so the time of day is
                // dropped from the reply.
                foreach (var item in table.rows)
                {
                    item.Intime = Convert.ToDateTime(item.Intime).ToString("yyyy-MM-dd");
                }
                var rows = table;
                // The total field carries the worker's point balance, not the number of history
                // rows.
                var countNum = workerInfo.WorkerPoints ?? 0;//师傅端小休币总数
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { rows = rows, total = countNum }), "操作成功", context);
            }
        }



        /// <summary>
        /// 师傅统计数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void WorkerStatic(SecureWorker user, HttpContext context)
        {
            var workerInfo = new sms_workerService().GetWorkerModel(user.WorkerCode);
            //订单统计
            sms_WorkOrderService ss = new sms_WorkOrderService();
            var s = ss.GetWorkTypeCount(user.WorkerCode, "", "");
            //售后单
            sms_WorkOrderService c = new sms_WorkOrderService();
            // Counts orders with status 608 whose ReceivePoint equals the worker's OrganizeName,
            // rather than matching the worker code.
            var source5 = c.GetField<int>(ParamQuery.Instance().Select("count(*)").From($@"sms_WorkOrder ").AndWhere("ReceivePoint", workerInfo.OrganizeName)
                .AndWhere("Status", "608"));
            // The after-sales count is placed under key "608" next to the per-type counts.
            s.Add("608", source5);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(s), "操作成功", context);
        }
    }
}
