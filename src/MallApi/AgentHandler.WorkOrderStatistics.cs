/*
 * Returns work-order statistics for the caller's service point. It first requires a date, then
 * finds the enabled system user whose code matches the worker. It builds four count queries over
 * sms_WorkOrder, each filtered by that user's organize code, and adds the same creation-date
 * window to each according to Type. It runs them and sends the six figures back as one JSON
 * success response, or a fail response when no usable user is found.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.Collections.Generic;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void WorkOrderStatistics(HttpContext context,SecureWorker user)
        {
            var request = context.Request;
            var type = request["Type"] ?? "";//year 按年 ，month按月 day按日期 
            string date = request["Date"] ?? "";
            // Date is required for every Type, even though a Type other than year, month or day
            // adds no date filter at all.
            if (string.IsNullOrEmpty(date))
            {
                APIUtility.AjaxFail("0","日期不能为空值!",context:context);
                return;
            }
            sys_userService sys = new sys_userService();
            // Only an enabled user whose UserCode equals the worker code is accepted; its
            // OrganizeCode is the servicepoint value every query below filters by.
            var User = sys.GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable",1));
            if (User!= null && !string.IsNullOrEmpty(User.UserCode))
            {
                psi_transfersapplyService pas = new psi_transfersapplyService();
                var param = ParamQuery.Instance();
                param.Select(" count(*) as Num").From("sms_WorkOrder").AndWhere("servicepoint", User.OrganizeCode);
                var param1 = ParamQuery.Instance();
                param1.Select(" count(*) as FinishNum")
                        .From("sms_WorkOrder")
                        .AndWhere("servicepoint", User.OrganizeCode)
                        .AndWhere("", "finishdate is not null",Cp.SQL);

                var param2 = ParamQuery.Instance();
                // The left join keeps work orders that have no settlement row: they still add to
                // the count but give null to the sum, and ISNULL turns an empty sum into 0.
                param2.Select(" count(*) as UnsettleNum,ISNULL( sum(E.TotalMoney),0) as UnsettledAmount")
                    .From("sms_WorkOrder A left join  [dbo].[sms_ServicePointWorkOrderSettlement] E on E.WorkOrderID = A.WorkOrderID")
                    .AndWhere("servicepoint", User.OrganizeCode)
                    .AndWhere("","A.Status in('617','616','785','786','793','959')",Cp.SQL);

                var param3 = ParamQuery.Instance();
                param3.Select(" count(*) as settleNum,ISNULL( sum(E.TotalMoney),0) as settledAmount")
                      .From("sms_WorkOrder A left join  [dbo].[sms_ServicePointWorkOrderSettlement] E on E.WorkOrderID = A.WorkOrderID")
                      .AndWhere("servicepoint", User.OrganizeCode)
                      .AndWhere("", "A.Status='790'", Cp.SQL);
                // Doubling single quotes lets the date value sit inside the quoted SQL literals
                // built in the switch below.
                date = date.Replace("'", "''");
                // Each case adds the same datediff condition to all four queries, with the A.
                // prefix on the two that join a second table; when Type matches no case, the
                // statistics cover all dates.
                switch(type)
                {
                    case "year":
                        param.AndWhere("", "datediff(yy,createdate,'" + date + "')=0",Cp.SQL);
                        param1.AndWhere("", "datediff(yy,createdate,'" + date + "')=0", Cp.SQL);
                        param2.AndWhere("", "datediff(yy,A.createdate,'" + date + "')=0", Cp.SQL);
                        param3.AndWhere("", "datediff(yy,A.createdate,'" + date + "')=0", Cp.SQL);
                        break;
                    case "month":
                        // Month mode expects a year-month value: appending -01 makes it the first
                        // day of that month, and a month datediff of 0 then matches any createdate
                        // in that calendar month.
                        param.AndWhere("", "datediff(m,createdate,'" + date + "-01')=0", Cp.SQL);
                        param1.AndWhere("", "datediff(m,createdate,'" + date + "-01')=0", Cp.SQL);
                        param2.AndWhere("", "datediff(m,A.createdate,'" + date + "-01')=0", Cp.SQL);
                        param3.AndWhere("", "datediff(m,A.createdate,'" + date + "-01')=0", Cp.SQL);
                        break; 
                    case "day":
                        param.AndWhere("", "datediff(d,createdate,'" + date + "')=0", Cp.SQL);
                        param1.AndWhere("", "datediff(d,createdate,'" + date + "')=0", Cp.SQL);
                        param2.AndWhere("", "datediff(d,A.createdate,'" + date + "')=0", Cp.SQL);
                        param3.AndWhere("", "datediff(d,A.createdate,'" + date + "')=0", Cp.SQL);
                        break;
                }

                // Each count query returns one value, read here as a decimal.
                decimal Num = pas.GetField<decimal>(param);
                decimal FinishNum = pas.GetField<decimal>(param1);
                // The member names read from these dynamic rows must equal the select aliases
                // above, since they are only resolved at runtime.
                dynamic dyUn = pas.GetDynamic(param2);
                dynamic dySet = pas.GetDynamic(param3);
                
                Dictionary<string, dynamic> jsonObj = new Dictionary<string, dynamic>();
                jsonObj.Add("Num", Num);
                jsonObj.Add("FinishNum", FinishNum);
                jsonObj.Add("UnsettleNum", dyUn.UnsettleNum);
                jsonObj.Add("UnsettledAmount", dyUn.UnsettledAmount);
                jsonObj.Add("settleNum", dySet.settleNum);
                jsonObj.Add("settledAmount", dySet.settledAmount);
                // The dictionary keys become the JSON field names the client reads.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(jsonObj), "操作成功", context: context);
            }
            else
            {
                // Reached when no enabled user matches the worker code or the match has an empty
                // UserCode.
                APIUtility.AjaxFail("0", "用户信息有误!", context: context);
            }

        }
    }
}
