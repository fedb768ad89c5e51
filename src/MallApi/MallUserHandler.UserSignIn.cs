/*
 * Handles a daily sign-in request that awards loyalty points to a consumer found by phone number.
 * It rejects the request when the mobile parameter is empty, points or sign-in are switched off,
 * or no matching consumer exists. The sign-in config rows give both the base award and streak
 * bonuses. A consumer with no sign record gets a new record and the base award. Otherwise the
 * streak count is advanced or reset and the award looked up. Then the sign record, the consumer's
 * point total and a history row are written in that order.
 */
using Bralera.Core;
using Bralera.Models;
using System;
using Bralera.Utils;
using System.Web;
using Bralera.Web.WebAPI.API;
using System.Net;
using Newtonsoft.Json;


namespace Bralera.Web.WebAPI.MallApi
{
    public partial class MallUserHandler: MallBaseHandler
    {
        protected void UserSignIn(HttpContext context)
        {
            string mobile = context.Request["Mobile"];
            string OpenId = context.Request["OpenID"];
            if (string.IsNullOrEmpty(mobile))
            {
                APIUtility.AjaxFail("0", "客户号码不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Doubling single quotes lets the number sit inside the quoted literals of the raw SQL
            // condition built below.
            string safeMobile = mobile.Replace("'", "''");

            sms_ConsumerService service = new sms_ConsumerService();
            //检测是否开启积分功能，true为开启，false为没有开启
            if (!service.CheckIsOpenIntegral())
            {
                APIUtility.AjaxFail("0", "积分功能暂未开启", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Each enabled IntegralSignIn row holds a Value of the form "days,points"; an empty
            // list means sign-in is off.
            var model = new sys_codeService().GetModelList(ParamQuery.Instance()
                .AndWhere("CodeType", "IntegralSignIn")
                .AndWhere("IsEnable", 1));
            if(model.Count == 0)
            {
                APIUtility.AjaxFail("0", "签到功能暂未开启", HttpStatusCode.NotAcceptable, context);
                return;
            }             
            // Matches the number against any of four phone columns and skips consumers flagged
            // Deleted.
            dynamic consumer = service.GetDynamic(ParamQuery.Instance()
            .Select("Name,ConsumerID,ConsumerIntegral")
            .AndWhere("", $"(Mobile='{safeMobile}' or tel='{safeMobile}' or Phone='{safeMobile}' or SpareMobile='{safeMobile}')", Cp.SQL)
            .AndWhere("Deleted", 0), true);

            if (consumer == null)
            {
                APIUtility.AjaxFail("0", "请先前往注册再操作签到", HttpStatusCode.NotAcceptable, context);
                return;
            }
           
            // A consumer whose point total is null starts from 0.
            int ConsumerIntegral = consumer.ConsumerIntegral ?? 0;
            sms_ConsumerIntegralHistoryService serviceHistory = new sms_ConsumerIntegralHistoryService();
            sys_EveryDayDateSignService serviceSign = new sys_EveryDayDateSignService();
            DateTime Intime = DateTime.Now;
            // With no stored record, an empty model is used, so its null ConsumerID marks a first
            // sign-in.
            sys_EveryDayDateSign signModel = serviceSign.GetModel(ParamQuery.Instance()
                .AndWhere("ConsumerID", consumer.ConsumerID)) ?? new sys_EveryDayDateSign();
            // The base award is the points part of the first config row as returned, e.g. "1,2"
            // gives 2.
            int AddIntegral = Convert.ToInt32(model[0].Value.Split(',')[1]);
            if (string.IsNullOrEmpty(signModel.ConsumerID))
            {
                serviceSign.Insert(ParamInsert.Instance()
                    .Column("ConsumerID", consumer.ConsumerID)
                    .Column("AddTime", Intime)
                    .Column("ClientMobile", mobile)
                    .Column("ContinueDates", 1));
                ConsumerIntegral += AddIntegral;
                //更新积分
                service.Update(ParamUpdate.Instance()
                    .Column("ConsumerIntegral", ConsumerIntegral)
                    .AndWhere("ConsumerID", consumer.ConsumerID));
                serviceHistory.Insert(ParamInsert.Instance()
                .Column("ClientMobile", mobile)
                .Column("InAcc", consumer.ConsumerID)
                .Column("Name", consumer.Name)
                .Column("Type", 2)
                .Column("NowIntegral", ConsumerIntegral)
                .Column("OpenID", OpenId)
                .Column("DoJiFen", AddIntegral)
                .Column("Description", "签到")
                .Column("Intime", Intime)
                .Column("DeleteFlag", 0)
                .Column("Calculate", 1));
                // The first sign-in replies with the new total alone, not the streak.
                APIUtility.AjaxSuccess($"{ConsumerIntegral}", "操作成功", context);
            }
            else
            {
                // Rejects only when the last sign-in is under 24 hours old and falls on the same
                // day of the month as now.
                if (signModel.AddTime < Intime && signModel.AddTime.AddDays(1) > Intime )
                {
                    if(signModel.AddTime.Day == Intime.Day)
                    {
                        APIUtility.AjaxFail("0", "当天内请勿重复签到", HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                }
                // The streak resets when a full calendar day was skipped: last sign Monday, now
                // Wednesday, Monday+1 is before Wednesday, so 1; now Tuesday, the streak goes up
                // by one.
                int Continue = Convert.ToInt32(signModel.ContinueDates)+1;
                if(signModel.AddTime.Date.AddDays(1) < Intime.Date)
                {
                    Continue = 1;
                }
                // If no row decides the award, the loop ends with 0 points.
                int DoJiFen = 0;
                // Rows are checked in the order returned, e.g. "1,2","3,5","7,20": streak 3
                // matches k=3 for 5 points; streak 4 is below 7 so gets base 2; streak 7 gets 20;
                // streak 8 passes the last key, gets base 2 and restarts at 1.
                for (int i = 0; i <= model.Count-1; i++)
                {
                    string[] strList = model[i].Value.Split(',');
                    int k1 = Convert.ToInt32(strList[0]);
                    int v1 = Convert.ToInt32(strList[1]);
                    if (Continue < k1)
                    {
                        DoJiFen = AddIntegral;
                        break;
                    }
                    else
                    {
                        if (i == model.Count - 1 && Continue > k1)
                        {
                            DoJiFen = AddIntegral;
                            Continue = 1;
                            break;
                        }
                        if (Continue == k1)
                        {
                            DoJiFen = v1;
                            break;
                        }
                    }
                }
                ConsumerIntegral += DoJiFen;
                // The sign record stores the possibly reset streak and the current time, which the
                // next request's checks read.
                serviceSign.Update(ParamUpdate.Instance()
                        .Column("ContinueDates", Continue)
                        .Column("ClientMobile", mobile)
                        .Column("AddTime", Intime)
                        .AndWhere("ConsumerID", consumer.ConsumerID));
                //更新积分
                service.Update(ParamUpdate.Instance()
                    .Column("ConsumerIntegral", ConsumerIntegral)
                    .AndWhere("ConsumerID", consumer.ConsumerID));
                // Calculate stores the streak after any reset, where the first sign-in stored 1.
                serviceHistory.Insert(ParamInsert.Instance()
                .Column("ClientMobile", mobile)
                .Column("InAcc", consumer.ConsumerID)
                .Column("Name", consumer.Name)
                .Column("Type", 2)
                .Column("NowIntegral", ConsumerIntegral)
                .Column("OpenID", OpenId)
                .Column("DoJiFen", DoJiFen)
                .Column("Description", "签到")
                .Column("Intime", Intime)
                .Column("DeleteFlag", 0)
                .Column("Calculate", Continue));

                // This branch replies with a JSON object holding both the new total and the
                // streak.
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(new {ConsumerIntegral,Continue }), "操作成功", context);
            }
        }
    }
}
