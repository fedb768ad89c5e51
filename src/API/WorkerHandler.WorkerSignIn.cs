/*
 * Records a worker's daily sign-in and awards points for it. Reward tiers come from enabled
 * sys_code rows of type IntegralSignIn, each holding a "days,points" value. The worker's streak
 * and last sign-in time live in one sys_EveryDayDateSign row keyed by the worker code. A first
 * sign-in creates that row and later ones update it. Every awarded sign-in also writes the new
 * total to the worker record, appends a history row and replies with the new total.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Core;
using Newtonsoft.Json;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// Replies through APIUtility on the given context instead of returning a value; each
        /// failure path sends a NotAcceptable reply and stops before any write.
        /// </summary>
        protected void WorkerSignIn(SecureWorker user, HttpContext context)
        {
            string WorkerCode = user.WorkerCode;
            List<sys_code> list = new sys_codeService().GetModelList(ParamQuery.Instance().AndWhere(sys_code._.CodeType, "IntegralSignIn").AndWhere(sys_code._.IsEnable, 1));
            if (list.Count == 0)
            {
                APIUtility.AjaxFail("0", "签到功能暂未开启", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            var worker = new sms_workerService().GetWorkerModel(user.WorkerCode);
            if (worker == null)
            {
                APIUtility.AjaxFail("0", "师傅信息不存在或登录失效，请重新操作", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            // A worker with no points yet starts from 0.
            decimal newIntegral = worker.WorkerPoints ?? 0;
            sms_ConsumerIntegralHistoryService service = new sms_ConsumerIntegralHistoryService();
            sys_EveryDayDateSignService dta = new sys_EveryDayDateSignService();
            DateTime timenow = DateTime.Now;
            // When no row exists a fresh object is used, and its empty ConsumerID then marks the
            // first sign-in below.
            sys_EveryDayDateSign dat = dta.GetModel(ParamQuery.Instance().AndWhere(sys_EveryDayDateSign._.ConsumerID, worker.WorkerCode)) ?? new sys_EveryDayDateSign();

            // The streak this sign-in reaches if it continues the stored one.
            int continueNumber = Convert.ToInt32(dat.ContinueDates) + 1;
            // The base reward is the second field of the first tier's Value, so each Value needs a
            // comma or the index fails.
            int prizeIntgral = Convert.ToInt32(list[0].Value.Split(',')[1]);
            if (string.IsNullOrEmpty(dat.ConsumerID))
            {
                // First sign-in: the streak starts at 1 and only the base reward is given, without
                // looking at the tiers.
                dta.Insert(ParamInsert.Instance().Column(sys_EveryDayDateSign._.ConsumerID, worker.WorkerCode).Column(sys_EveryDayDateSign._.AddTime, timenow).Column(sys_EveryDayDateSign._.ClientMobile, worker.WorkerCode)
                    .Column(sys_EveryDayDateSign._.ContinueDates, 1));
                newIntegral += prizeIntgral;
                new sms_workerService().Update(ParamUpdate.Instance().Column(sms_worker._.WorkerPoints, newIntegral).AndWhere(sms_worker._.WorkerCode, worker.WorkerCode));
                service.Insert(ParamInsert.Instance().Column(sms_ConsumerIntegralHistory._.ClientMobile, worker.WorkerCode)
                    .Column("Name", worker.WorkerName).Column(sms_ConsumerIntegralHistory._.Type, 2).Column(sms_ConsumerIntegralHistory._.NowIntegral, newIntegral).Column(sms_ConsumerIntegralHistory._.OpenID, worker.WXNumber)
                    .Column(sms_ConsumerIntegralHistory._.DoJiFen, prizeIntgral).Column(sms_ConsumerIntegralHistory._.Description, "签到").Column(sms_ConsumerIntegralHistory._.Intime, timenow).Column(sms_ConsumerIntegralHistory._.DeleteFlag, 0)
                    .Column(sms_ConsumerIntegralHistory._.InAcc, worker.WorkerCode).Column(sms_ConsumerIntegralHistory._.Calculate, 1));
                // Unlike the other success replies, this one sends the bare total rather than a
                // JSON object with the streak.
                APIUtility.AjaxSuccess(newIntegral.ToString(), "操作成功", context);
                return;
            }


            int maxIntervalDay = 0;
            // A sign-in is a repeat only if the last one was under 24 hours ago and on the same
            // day of the month; 23:00 followed by 08:00 the next day differ, so the second is
            // awarded.
            if (dat.AddTime < timenow && dat.AddTime.AddDays(1) > timenow)//24小时内
            {
                int preday = dat.AddTime.Day;
                int day = timenow.Day;
                if (preday == day)//今天已签到，返回不用重复计算。
                {
                    // Nothing is written here, and b is the stored streak plus one.
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(new { a = newIntegral, b = continueNumber}), "操作成功", context);
                    return;
                }
            }
            // More than 48 hours since the last sign-in restarts the streak; a gap between 24 and
            // 48 hours keeps it counting.
            if (dat.AddTime.AddDays(2) < timenow)
            {
                continueNumber = 1;
            }

            maxIntervalDay = 0;
            // Walks the tiers in the order returned. With tiers 1,5 then 3,10 then 7,20, a streak
            // of 3 earns 10. A streak of 5 stops at the 7-day tier and earns the base 5. A streak
            // of 8 passes the last tier, earns 5 and restarts at 1.
            for (int i = 0; i <= list.Count - 1; i ++)
            {
                string[] lstValues = list[i].Value.Split(',');
                int days = Convert.ToInt32(lstValues[0]);
                int prizes = Convert.ToInt32(lstValues[1]);
                if (continueNumber < days)
                {
                    maxIntervalDay = prizeIntgral;
                    break;
                }
                else if (i == list.Count - 1 && continueNumber > days)
                {
                    maxIntervalDay = prizeIntgral;
                    continueNumber = 1;
                    break;
                };
                // On the last tier one of the three tests always holds, so the loop always sets
                // maxIntervalDay before ending.
                if (continueNumber == days)
                {
                    maxIntervalDay = prizes;
                    break;
                }
            }
            newIntegral += maxIntervalDay;
            // Saves the streak, possibly reset to 1, and the current time that the next call
            // compares against.
            dta.Update(ParamUpdate.Instance().Column(sys_EveryDayDateSign._.ContinueDates, continueNumber).Column(sys_EveryDayDateSign._.ClientMobile, worker.WorkerCode).Column(sys_EveryDayDateSign._.AddTime, timenow)
                .AndWhere(sys_EveryDayDateSign._.ConsumerID, worker.WorkerCode));
            // Writes an absolute total computed from the points read earlier, not an increment.
            new sms_workerService().Update(ParamUpdate.Instance().Column(sms_worker._.WorkerPoints, newIntegral).AndWhere(sms_worker._.WorkerCode, worker.WorkerCode));
            service.Insert(ParamInsert.Instance().Column(sms_ConsumerIntegralHistory._.ClientMobile, worker.WorkerCode)
                .Column("Name", worker.WorkerName).Column(sms_ConsumerIntegralHistory._.Type, 2).Column(sms_ConsumerIntegralHistory._.NowIntegral, newIntegral).Column(sms_ConsumerIntegralHistory._.OpenID, worker.WXNumber)
                .Column(sms_ConsumerIntegralHistory._.DoJiFen, maxIntervalDay).Column(sms_ConsumerIntegralHistory._.Description, "签到").Column(sms_ConsumerIntegralHistory._.Intime, timenow).Column(sms_ConsumerIntegralHistory._.DeleteFlag, 0)
                .Column(sms_ConsumerIntegralHistory._.InAcc, worker.WorkerCode).Column(sms_ConsumerIntegralHistory._.Calculate, 1));
            // a is the new point total and b the streak just stored.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(new { a = newIntegral, b = continueNumber }), "操作成功", context);
        }
    }
}
