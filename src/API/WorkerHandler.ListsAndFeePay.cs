/*
 * Serves three worker-facing API actions, all on the signed-in SecureWorker and the HttpContext,
 * answering through APIUtility.AjaxSuccess or AjaxFail. WorkerList builds two paged queries, one
 * over sms_worker rows in the user's organization and one over sys_user rows, then merges them and
 * adds a days-left figure. PayList returns the worker's fee-payment rows that have one fixed
 * status. SubmitWorkerContractFeePay checks the worker's points, caps their money value at the
 * amount due, and hands everything to the service that records the payment.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 师傅相关
    /// </summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 师傅列表
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void WorkerList(SecureWorker user,HttpContext context)
        {
            var WorkerCode = user.WorkerCode;
            string keyword = context.Request["keyword"];
            int pageSize = 10;
            int pageNum = 1;
            // CheckNum returning 0 (missing or unusable input) keeps the default of 10 rows per
            // page and page 1.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            ParamQuery pq = ParamQuery.Instance().Paging(pageNum, pageSize)
                .Select(@"Organize.WorkerType, d.Text as EmployeeName, Organize.ID,a.WXNumber,0 Leftday,b.Text as WorkerShopTypeName, a.WorkerNo,a.WorkerCode,a.WorkerName,a.WorkerShopType,a.IndustryParentType,a.CreateDate,a.IndustryParentTypeName,Organize.ServiceBeginTime,Organize.ServiceEndTime")
                .From(@" sms_worker a 
                inner join sms_WorkerOrganize Organize on a.WorkerCode=Organize.WorkerCode 
                left join sys_code b on a.WorkerShopType=b.code left join sys_code d on Organize.WorkerType=d.value and d.codetype='WorkerJob' 
                ").AndWhere("Organize.IsDeleted", "0").AndWhere("Organize.OrganizeCode", user.OrganizeCode).OrderBy(" CreateDate desc ");
            if (!string.IsNullOrEmpty(keyword))
            {
                // Doubling single quotes keeps the keyword inside its SQL string literal, since
                // this condition is added as raw SQL text.
                pq.AndWhere("", string.Format("(a.WorkerName like '%{0}%' or a.IndustryParentTypeName like '%{0}%' or a.WorkerCode like '%{0}%' )", keyword.Replace("'", "''")), Cp.SQL);
            }
            var models = new sms_workerService().GetDynamicList(pq);

            // Finds a sys_user whose UserMobile equals the worker code; its OrganizeCode scopes
            // the second query.
            var user1 = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", user.WorkerCode), true);
            // Columns are aliased to the names used by the first query so that rows from both
            // sources serialize with the same shape.
            ParamQuery pq1 = ParamQuery.Instance().Paging(pageNum, pageSize)
                .Select(@" Organize.WorkerType, d.Text as EmployeeName, Organize.ID,'' WXNumber,0 Leftday,b.Text as WorkerShopTypeName, a.UserId WorkerNo,a.UserCode WorkerCode,a.UserName WorkerName,'' WorkerShopType,
 '' IndustryParentType,a.CreateDate,'' IndustryParentTypeName, Organize.ServiceBeginTime,Organize.ServiceEndTime")
                .From(@" sys_user a 
                inner join sms_WorkerOrganize Organize on a.UserCode=Organize.WorkerCode 
                 left join sys_code b on Organize.WorkerType=b.code left join sys_code d on Organize.WorkerType=d.value and d.codetype='WorkerJob' 
                ").AndWhere("Organize.IsDeleted", "0").AndWhere("a.UserCode", string.Format("a.UserCode!='{0}'", (WorkerCode ?? "").Replace("'", "''")), Cp.SQL).AndWhere("Organize.IsDeleted", "0").AndWhere("a.OrganizeCode", user1?.OrganizeCode).OrderBy(" a.CreateDate desc ");
            if (!string.IsNullOrEmpty(keyword))
            {
                pq1.AndWhere("", string.Format("(a.UserName like '%{0}%'  or a.UserCode like '%{0}%' )", keyword.Replace("'", "''")), Cp.SQL);
            }
            // Both queries use the same page number and size, so one response can hold up to twice
            // pageSize rows.
            var models1 = new sms_workerService().GetDynamicList(pq1);

            List<object> list = new List<object> { };
            list.AddRange(models);
            // When no matching sys_user exists, the second result set is discarded and only
            // sms_worker rows are returned.
            if (user1 != null) list.AddRange(models1);
            foreach (dynamic item in list)
            {
                // Leftday counts whole days to the end of service plus one. For example, an end
                // time 2.5 days ahead gives Days = 2 and Leftday = 3. This must run before the
                // next line, which turns ServiceEndTime into a string.
                item.Leftday = (item.ServiceEndTime - DateTime.Now).Days + 1;
                item.ServiceEndTime = Convert.ToDateTime(item.ServiceEndTime).ToString("yyyy-MM-dd");
            }
            Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        /// <summary>
        /// 费用支付订单
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void PayList(SecureWorker user, HttpContext context)
        {
            var WorkerCode = user.WorkerCode;
            string keyword = context.Request["keyword"];
            int pageSize = 10;
            int pageNum = 1;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            ParamQuery pq = ParamQuery.Instance().Paging(pageNum, pageSize)
                .Select(@" a.*,b.WorkerName ")
                .From(" sms_WorkerContractFeePayList a left join sms_worker b on a.workercode=b.workercode").AndWhere("a.PayStatus", "1013").AndWhere("a.WorkerCode", WorkerCode).OrderBy(" a.CreateDate desc ");
            var models = new sms_WorkerContractFeePayListService().GetDynamicList(pq);
            Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(models), "操作成功！", context);
        }




        /// <summary>
        /// 师傅工单支付费用(工单费用，配件费用，上门费，远程费)
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void SubmitWorkerContractFeePay(SecureWorker user, HttpContext context)
        {
            var WorkerCode = user.WorkerCode;
            string RuleNo = context.Request["RuleNo"] ?? "";
            string OrganizeCode = "";

            OrganizeCode = user.OrganizeCode;


            // The fee ID is generated before any validation, so a request that fails later still
            // asks the service for a key.
            string keyFeeID = new sms_WorkerContractFeePayListService().StoreKeyWithType("CF", "yymmdd", 5, "sms_WorkerContractFeePayList", "FeeID");

            // A missing trueMoney converts to 0.
            decimal Money = Convert.ToDecimal(context.Request["trueMoney"]);

            int integralNum = Convert.ToInt32(context.Request["IntegralNum"] ?? "0");
            var workerInfo = new sms_workerService().GetWorkerModel(user.WorkerCode);
            if (workerInfo == null)
            {
                Bralera.Utils.APIUtility.AjaxFail("0", "师傅信息不存在或登录失效，请重新操作", HttpStatusCode.NotAcceptable, context);
                return;
            }
            decimal tempIntegralNum = workerInfo.WorkerPoints ?? 0;
            // This check applies only when points are spent. It rejects the request when the
            // balance is less than or equal to the requested points, so spending the exact balance
            // also fails.
            if (tempIntegralNum <= integralNum && integralNum > 0)
            {
                Bralera.Utils.APIUtility.AjaxFail("0", "积分不够无法进行支付,请重新进行操作", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Every 100 points are worth 1 unit of money, rounded to two decimals. For example,
            // 250 points give 2.50.
            decimal integralNum2 = Math.Round(integralNum / Convert.ToDecimal(100), 2);
            if (string.IsNullOrEmpty(WorkerCode) || string.IsNullOrEmpty(OrganizeCode))
            {
                Bralera.Utils.APIUtility.AjaxFail("0", "电话和机构信息不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // Points worth more than the amount due are capped. With Money 1.80 and 250 points,
            // integralNum2 becomes 1.80 and integralNum becomes 180.
            if (Money - integralNum2 < 0)
            {
                integralNum2 = Money;
                integralNum = Convert.ToInt32(integralNum2 * 100);
            }

            // Any result above zero counts as success. Zero or less is reported as the order
            // having been handled elsewhere.
            decimal t_yn = new sms_WorkerContractFeePayListService().SubmitWorkerWorkOrderFeePay(OrganizeCode, integralNum, integralNum2, RuleNo, WorkerCode, "", keyFeeID, Money, "worker", "1012", "");
            if (t_yn > 0)
            {
                Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    FeeID = keyFeeID,
                    IsPaySuccess = Money - integralNum2 > 0 ? false : true,
                }), "操作成功！", context);

            }
            else
            {
                Bralera.Utils.APIUtility.AjaxFail("0", "订单或报单已经被其他服务商已经处理，请刷新后查看!", HttpStatusCode.NotImplemented, context);
            }

        }

    }
}
