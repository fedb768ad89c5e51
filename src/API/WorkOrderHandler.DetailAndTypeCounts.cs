/*
 * Serves worker-facing API actions: the enabled time-slot code list, the package and detail data
 * of one work order, and the counts shown on the engineer home page. Each action reads its
 * parameters from the request, queries through service objects and ParamQuery builders, and writes
 * its reply through APIUtility.AjaxSuccess or AjaxFail. Each count action takes a dictionary from
 * sms_WorkOrderService and adds key "998" (the alarm task count) and key "999" (the work order
 * count plus the alarm count). Two of them can instead forward the request to a remote handler and
 * write back its raw reply. Each call creates its own service instances, so no state is shared
 * between requests.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {

        protected void GetTimeSlot(SecureWorker user, HttpContext context)
        {
            // Only codes of type TimeSlot with IsEnable = 1 are returned, and only their Text and
            // Code columns.
            List<object> data = new sys_codeService().GetDynamicList(ParamQuery.Instance().Select("Text,Code").AndWhere("CodeType", "TimeSlot").AndWhere("IsEnable", 1));
            APIUtility.AjaxSuccess(data.SerializeObject(), "操作成功", context);
        }

        protected void GetConsumerPackage(SecureWorker user, HttpContext context)
        {
            // A missing or empty WorkOrderID stops the call with fail code "0" before any service
            // is created.
            string workOrderId = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderId))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The current user is passed along with the id, so the service can use the caller's
            // identity in the lookup.
            var listarray = new sms_WorkOrderService().GetConsumerPackage(workOrderId, user);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(listarray), "操作成功！", context);
        }

        protected void GetWorkOrderDetail(SecureWorker user, HttpContext context)
        {
            // The caller must be known as a worker or, failing that, as a system user whose
            // UserMobile equals the worker code. The request is rejected with code "-2" only when
            // both lookups return null.
            var workerModel = new sms_workerService().GetWorkerModel(user.WorkerCode);

            if (workerModel == null)
            {
                var userModel = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile",user.WorkerCode),true);
                if (userModel==null) {
                    APIUtility.AjaxFail("-2", "该账号已经被锁定，请联系系统管理员", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
            }


            // The account check runs before this check, so a caller with no matching account gets
            // "-2" even when WorkOrderID is also missing.
            string workOrderId = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderId))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            var obj = new sms_WorkOrderService().GetWorkOrderDetail(workOrderId, user);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(obj), "操作成功!", context);
        }


        /// <summary>
        /// 工程师首页获取数量
        /// </summary>
        public void GetWorkTypeCount(SecureWorker user, HttpContext context)
        {
            // Both filters are trimmed only when present; null stays null, so later checks can
            // still use IsNullOrEmpty.
            string keywords = context.Request["keywords"];
            string bookTime = context.Request["booktime"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }

            if (!string.IsNullOrEmpty(bookTime))
            {
                bookTime = bookTime.Trim();
            }
            // When this setting is "1", the count is computed by a remote handler. Only keywords,
            // token and api are sent there, with keywords URL-encoded from the raw request value
            // rather than the trimmed one.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                string con = WebRequestHelper.GetData("keywords=" + HttpUtility.UrlEncode(context.Request["keywords"])
                         + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                // The remote reply is written as received, without the AjaxSuccess wrapper used by
                // the local branch.
                context.Response.Write(con);
            }
            else
            {
                sms_WorkOrderService _service = new sms_WorkOrderService();
                var dic = _service.GetWorkTypeCount(user.WorkerCode, keywords, bookTime);
                // This alarm count uses only the worker and the three status values. Keywords and
                // booktime do not affect it.
                var taskservice = new sms_AlarmTaskService();
                //报警任务数量
                var alarmcount = taskservice.GetField<int>(ParamQuery.Instance().Select("count(*)")
                     .From("sms_AlarmTask ")
                     .AndWhere("WorkerID", user.WorkerCode)
                     .AndWhere("Status", string.Format("(Status='{0}' or Status='{1}' or Status='{2}')", 613, 731, 787), Cp.SQL)
                 );
                // "998" is added after the service has built the per-type counts, so it sits
                // alongside whatever keys the service returned.
                dic.Add("998", alarmcount);
                // This base query counts the worker's orders in the same three statuses as the
                // alarm tasks. The booktime branches below narrow it further.
                var pq = ParamQuery.Instance().Select("count(*)")
                        .From("sms_WorkOrder A")
                        .AndWhere("A.WorkerID", user.WorkerCode)
                        .AndWhere("A.Status", string.Format("(A.Status='{0}' or A.Status='{1}' or A.Status='{2}')", 613, 731, 787), Cp.SQL);
                if (!string.IsNullOrEmpty(bookTime))
                {
                    // "-1" narrows the count to status 731 only.
                    if (bookTime == "-1")
                    {
                        pq.AndWhere("", "(A.Status='731')", Cp.SQL);
                    }
                    else if (bookTime == "-2")
                    {
                        // "-2" keeps orders whose appointment date is at or before the current
                        // server time, formatted with DateTime.ToString.
                        pq.AndWhere("", $"(A.WorkerAppointDate<='{DateTime.Now.ToString()}')", Cp.SQL);
                    }
                    else
                    {
                        int days;
                        // Any other integer counts orders appointed that many calendar days from
                        // today. For example, "2" keeps orders where datediff(day, getdate(),
                        // WorkerAppointDate) is 2, and "0" keeps today's. Text that does not parse
                        // adds no filter.
                        if (int.TryParse(bookTime, out days))
                        {
                            pq.AndWhere("", $"(datediff(day,getdate(),A.WorkerAppointDate)='{days}')", Cp.SQL);
                        }
                    }
                }
                var workordercount = _service.GetField<int>(pq);

                // "999" is the combined total. For example, 4 matching orders and 3 alarm tasks
                // give 7.
                dic.Add("999", workordercount + alarmcount);
                APIUtility.AjaxSuccess(dic.SerializeObject(), "操作成功", context);
            }
        }

        /// <summary>
        /// 工程师首页(预派)获取数量
        /// </summary>
        public void GetWorkTypeCountYuPai(SecureWorker user, HttpContext context)
        {
            // Unlike the plain count action, this variant takes no booktime filter.
            string keywords = context.Request["keywords"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }
            if (GetUseNetPort("UseNetPort") == "1")
            {
                string con = WebRequestHelper.GetData("keywords=" + HttpUtility.UrlEncode(context.Request["keywords"])
                    + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(con);
            }
            else
            {
                sms_WorkOrderService _service = new sms_WorkOrderService();
                // The per-type counts come from the pre-dispatch service method. The two totals
                // below are built exactly as in GetWorkTypeCount without a booktime filter, so
                // keywords do not change "998" or "999".
                var dic = _service.GetWorkTypeCountYuPai(user.WorkerCode, keywords);
                var taskservice = new sms_AlarmTaskService();
                //报警任务数量
                var alarmcount = taskservice.GetField<int>(ParamQuery.Instance().Select("count(*)")
                     .From("sms_AlarmTask ")
                     .AndWhere("WorkerID", user.WorkerCode)
                     .AndWhere("Status", string.Format("(Status='{0}' or Status='{1}' or Status='{2}')", 613, 731, 787), Cp.SQL)
                );
                dic.Add("998", alarmcount);
                var workordercount = _service.GetField<int>(ParamQuery.Instance().Select("count(*)")
                    .From("sms_WorkOrder A")
                    .AndWhere("A.WorkerID", user.WorkerCode)
                    .AndWhere("A.Status", string.Format("(A.Status='{0}' or A.Status='{1}' or A.Status='{2}')", 613, 731, 787), Cp.SQL)
                );

                dic.Add("999", workordercount + alarmcount);
                APIUtility.AjaxSuccess(dic.SerializeObject(), "操作成功", context);
            }
        }

        /// <summary>
        /// 工程师首页 已完成工单获取数量
        /// </summary>
        public void GetFinishWorkTypeCount(SecureWorker user, HttpContext context)
        {
            string keywords = context.Request["keywords"];
            // IsRespondents selects records with ("1") or without (any other non-empty value) a
            // RespondentsMobile. SearchTime is used only when the XinHaiXuSet setting is not
            // "false".
            string IsRespondents = context.Request["IsRespondents"];
            string SearchTime = context.Request["SearchTime"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }
            // Single quotes are doubled so the keyword stays inside the quoted LIKE literals
            // below. For example, O'Neil becomes O''Neil. A null keyword becomes an empty string.
            string safeKeywords = (keywords ?? "").Replace("'", "''");
            // The type stays "false" unless the master settings hold a non-empty XinHaiXuSet
            // value. Any other value, not only "true", selects the second branch.
            string type = "false";
            SiteSettings setting = SettingsManager.GetMasterSettings(false);
            if (setting.XinHaiXuSet != null && !string.IsNullOrEmpty(setting.XinHaiXuSet))
            {
                type = setting.XinHaiXuSet;
            }
            if (type == "false")
            {
                sms_WorkOrderService _service = new sms_WorkOrderService();
                // The same type, respondent flag and search time are passed to the service, so its
                // per-type counts follow the same mode as the totals.
                var dic = _service.GetFinishWorkTypeCount(user.WorkerCode, keywords, type, IsRespondents, SearchTime);
                var taskservice = new sms_AlarmTaskService();
                //报警任务数量

                var pq = ParamQuery.Instance().Select("count(*)")
                                        .From("sms_AlarmTask A left join sms_Consumer b on A.consumerid=b.consumerid left join sms_ConsumerAddress c on A.consumeraddressid=c.id")
                                        .AndWhere("A.WorkerID", user.WorkerCode)
                                        .AndWhere("A.Status", string.Format("(A.Status='{0}' or A.Status='{1}' or A.Status='{2}' or A.Status='{3}' or A.Status='{4}' or A.Status='{5}')", 616, 617, 793, 790, 786, 959), Cp.SQL)
                                    .AndWhere("A.FinishDate", "datediff(month, A.FinishDate, getdate())=0", Cp.SQL);
                // The keyword is matched against the customer's name and phone fields and the
                // address text. The joins above supply these columns.
                if (!string.IsNullOrEmpty(keywords))
                {
                    pq.AndWhere("", $"(b.Name like '%{safeKeywords}%' or b.Mobile like '%{safeKeywords}%' or b.Tel like '%{safeKeywords}%' or b.Phone like '%{safeKeywords}%' or b.SpareMobile like '%{safeKeywords}%' or c.DetailAddress like '%{safeKeywords}%')", Cp.SQL);
                }
                if (!string.IsNullOrEmpty(IsRespondents))
                {
                    pq.AndWhere("", (IsRespondents == "1") ? " A.RespondentsMobile is not null " : " A.RespondentsMobile is null ", Cp.SQL);
                }
                // This mode applies the same keyword, respondent and month filters to alarm tasks
                // as to work orders, so "998" and "999" cover the same slice.
                var alarmcount = taskservice.GetField<int>(pq);
                dic.Add("998", alarmcount);

                // The builder is replaced with a fresh query rather than extended, because the
                // alarm conditions must not carry over to the work order table.
                pq = ParamQuery.Instance().Select("count(*)")
                                        .From("sms_WorkOrder A left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                                        .AndWhere("A.WorkerID", user.WorkerCode)
                                        .AndWhere("A.Status", string.Format("(A.Status='{0}' or A.Status='{1}' or A.Status='{2}' or A.Status='{3}' or A.Status='{4}' or A.Status='{5}')", 616, 617, 793, 790, 786, 959), Cp.SQL)
                                    .AndWhere("A.FinishDate", "datediff(month, A.FinishDate, getdate())=0", Cp.SQL);
                if (!string.IsNullOrEmpty(keywords))
                {
                    pq.AndWhere("", $"(b.Name like '%{safeKeywords}%' or b.Mobile like '%{safeKeywords}%' or b.Tel like '%{safeKeywords}%' or b.Phone like '%{safeKeywords}%' or b.SpareMobile like '%{safeKeywords}%' or c.DetailAddress like '%{safeKeywords}%')", Cp.SQL);
                }
                if (!string.IsNullOrEmpty(IsRespondents))
                {
                    pq.AndWhere("", (IsRespondents == "1") ? " A.RespondentsMobile is not null " : " A.RespondentsMobile is null ", Cp.SQL);
                }
                var workordercount = _service.GetField<int>(pq);

                dic.Add("999", workordercount + alarmcount);


                APIUtility.AjaxSuccess(dic.SerializeObject(), "操作成功", context);
            }
            else
            {
                sms_WorkOrderService _service = new sms_WorkOrderService();
                var dic = _service.GetFinishWorkTypeCount(user.WorkerCode, keywords, type, IsRespondents, SearchTime);
                var taskservice = new sms_AlarmTaskService();

                // In this mode the alarm count uses only the worker, the six statuses and a
                // rolling window from two months before now up to now. Keywords, IsRespondents and
                // SearchTime do not change it.
                var alarmcount = taskservice.GetField<int>(ParamQuery.Instance().Select("count(*)")
                    .From("sms_AlarmTask A")
                    .AndWhere("A.WorkerID", user.WorkerCode)
                    .AndWhere("A.Status", string.Format("(A.Status='{0}' or A.Status='{1}' or A.Status='{2}' or A.Status='{3}' or A.Status='{4}' or A.Status='{5}')", 616, 617, 793, 790, 786, 959), Cp.SQL)
                   .AndWhere("A.FinishDate", "A.FinishDate>='"+System.DateTime.Now.AddMonths(-2).ToString()+"' and A.FinishDate<'"+System.DateTime.Now+"'", Cp.SQL));
                dic.Add("998", alarmcount);

                // Here the keyword condition is always added. When no keyword is given,
                // safeKeywords is empty and every pattern becomes '%%'.
                var pq = ParamQuery.Instance().Select("count(*)")
                        .From("sms_WorkOrder A left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                        .AndWhere("A.WorkerID", user.WorkerCode)
                        .AndWhere("A.WorkerID", $"(b.Name like '%{safeKeywords}%' or b.Mobile like '%{safeKeywords}%' or b.Tel like '%{safeKeywords}%' or b.Phone like '%{safeKeywords}%' or b.SpareMobile like '%{safeKeywords}%' or c.DetailAddress like '%{safeKeywords}%')", Cp.SQL)
                        .AndWhere("A.Status", string.Format("(A.Status='{0}' or A.Status='{1}' or A.Status='{2}' or A.Status='{3}' or A.Status='{4}' or A.Status='{5}')", 616, 617, 793, 790, 786, 959), Cp.SQL);
                if (!string.IsNullOrEmpty(IsRespondents))
                {
                    pq.AndWhere("", (IsRespondents == "1") ? " A.RespondentsMobile is not null " : " A.RespondentsMobile is null ", Cp.SQL);
                }

                // "thismonth" keeps the current calendar month and "lastmonth" keeps the previous
                // one (month difference 1).
                if (SearchTime == "thismonth")
                {
                    pq.AndWhere("A.FinishDate", "datediff(month, A.FinishDate, getdate())=0", Cp.SQL);
                }
                else if (SearchTime == "lastmonth")
                {
                    pq.AndWhere("A.FinishDate", "datediff(month, A.FinishDate, getdate())=1", Cp.SQL);
                }
                else
                {
                    // Any other SearchTime value, including none, uses the rolling window. For
                    // example, run on the 15th, it spans from the 15th two months earlier up to
                    // the current moment.
                    pq.AndWhere("A.FinishDate", "A.FinishDate>='"+System.DateTime.Now.AddMonths(-2).ToString()+"' and A.FinishDate<'"+System.DateTime.Now+"'", Cp.SQL);
                }

                var workordercount = _service.GetField<int>(pq);

                // As in the first mode, "999" adds the alarm count to the filtered work order
                // count.
                dic.Add("999", workordercount + alarmcount);


                APIUtility.AjaxSuccess(dic.SerializeObject(), "操作成功", context);
            }
        }
    }
}
