/*
 * Serves two mall API actions on repair work orders. GetOrderList finds the accounts recommended
 * by the given mobile. It loads the repair orders placed from those accounts, joined with their
 * work orders, and narrows them by a search term and a status code. It then attaches a 5%
 * commission to each row and returns the rows as JSON. SubmitAppraiseWeiXin stores a customer's
 * rating for one work order, marks it reviewed, and answers success only when a row was updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using System.Net;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {

        public void GetOrderList(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            #region 订单情况dcl
            //1-所有的 dcl-待处理的未完结的 731-已完结未评价 613-已经评价613 608-608减少
            string status = context.Request["status"] ?? "1";
            // The search term is matched with LIKE against both the repair Mobile and ConsumerName
            // columns further down.
            string Name = context.Request["title"] ?? "";
            #endregion

            int totalorder = 0;
            decimal totalcommission = 0, amount;
            List<dynamic> list = new List<dynamic>();
            // Recommendation rows are limited to this Mobile as recommender and filtered on
            // PlatType with Cp.FitNULL; their LogonMobile values become the set of mobiles whose
            // repair orders are listed.
            var ReComList = new sms_ConsumerRecommendService().GetDynamicList(ParamQuery.Instance()
                .Select("RecommendMobile,LogonMobile,LogonDate")
                .AndWhere("RecommendMobile", Mobile)
                .AndWhere("PlatType", null, Cp.FitNULL));
            // With no recommendation rows, list stays empty and an empty JSON list is still
            // returned as success.
            if (ReComList.Any())
            {
                totalorder = ReComList.Count();
                string supplierCodes = string.Empty;
                // Joins the logon mobiles as "m1,m2,m3,"; the check below removes the trailing
                // comma before the list feeds the IN filter.
                foreach (var item in ReComList)
                {
                    supplierCodes += (string)item.LogonMobile + ",";
                }
                if (supplierCodes.EndsWith(","))
                {
                    supplierCodes = supplierCodes.Substring(0, supplierCodes.Length - 1);
                }

                //自己的维修人员
                supplierCodes = ApiUtils.StringToDeleteSQLNoBrace(supplierCodes);

                // The '' commission column is a placeholder that the statistics loop overwrites on
                // each row.
                ParamQuery ps = ParamQuery.Instance().Select("A.Mobile,A.totalPrice,A.couponPrice,A.ConsumerName,'' as commission").From("sms_WXRepair A left join sms_WorkOrder B on B.WorkOrderID=A.WorkOrderId")
                        .AndWhere("Mobile", supplierCodes, Cp.In);
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    // The term is concatenated into a raw Cp.SQL clause, so single quotes are
                    // doubled to keep it inside the quoted LIKE pattern.
                    string safeName = Name.Replace("'", "''");
                    ps = ps.AndWhere("", "(Mobile like '%" + safeName + "%' or ConsumerName like '%" + safeName + "%')", Cp.SQL);
                }
                // A blank status skips every status filter; an unrecognised code matches no case
                // and behaves like "1".
                if (!string.IsNullOrWhiteSpace(status))
                {
                    switch (status)
                    {
                        case "1"://全部
                            break;
                        case "dcl"://待处理：派工单生成时，带处理。
                            ps = ps.AndWhere("B.Status", "isnull(Status,'')=''", Cp.SQL);
                            break;
                        case "731"://731已完结（609完结状态，待评价所有已完结未评价订单，满意度总平均分去掉，接单情况统计时，累加完结的订单）。                                      
                            ps = ps.AndWhere("B.Status", status);
                            break;
                        case "613"://613已评价（待缴费状态）。          
                            // The "613" and "608" codes apply the same filter on the three
                            // statuses 608, 731 and 613.
                            ps = ps.AndWhere("B.Status", "(B.Status='608' or B.Status='731' or B.Status='613')", Cp.SQL);
                            break;
                        case "608"://608已完成改造（608减少）。
                            ps = ps.AndWhere("B.Status", "(B.Status='608' or B.Status='731' or B.Status='613')", Cp.SQL);
                            break;
                        case "wg"://未完工
                            // "Not finished" means dispatched (DistributeDate not empty) but
                            // FinishDate null or empty.
                            ps = ps.AndWhere("", "DistributeDate<>'' and ( B.FinishDate is null or B.FinishDate ='')", Cp.SQL);
                            break;
                        case "pj"://已评价
                            // Finished orders are split by HasWXReview, which SubmitAppraiseWeiXin
                            // sets to 1; "dpj" takes those still at 0.
                            ps = ps.AndWhere("B.HasWXReview", 1).AndWhere("", "B.FinishDate<>''", Cp.SQL);
                            break;
                        case "dpj"://待评价
                            ps = ps.AndWhere("B.HasWXReview", 0).AndWhere("", "B.FinishDate<>''", Cp.SQL);
                            break;
                    }
                }
                list = new sms_WXRepairService().GetDynamicList(ps);

                #region 统计数据
                if (list.Any())
                {
                    foreach (var item in list)
                    {
                        decimal a = 0, b = 0;
                        // A null totalPrice or couponPrice counts as zero in the commission.
                        if (item.totalPrice != null)
                        {
                            a = item.totalPrice;
                        }
                        if (item.couponPrice != null)
                        {
                            b = item.couponPrice;
                        }
                        // The commission is 5% of price after coupon, e.g. totalPrice 200 and
                        // couponPrice 20 give 180 × 0.05 = 9.00 on the row.
                        totalcommission += (a - b) * 0.05M;
                        item.commission = Math.Round((a - b) * 0.05M, 2);
                    }
                }
                #endregion
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        /// <summary>
        /// 改版用
        /// </summary>
        /// <param name="context"></param>
        protected void SubmitAppraiseWeiXin(HttpContext context, string sign)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string StarNum = context.Request["StarNum"];
            string Tap = context.Request["Tap"];
            string Remark = context.Request["Remark"];
            string EvaluationCheck = context.Request["EvaluationCheck"];
            string requestId = context.Request["requestId"];
            // Tap and Remark are joined with "|", e.g. Tap "fast" and no Remark give "fast|"; the
            // next line blanks it when both are missing.
            string Respondents = Tap + "|" + Remark;
            string hasConfirm = context.Request["hasConfirm"]; //是否有确认费用
            if (string.IsNullOrEmpty(Tap) && string.IsNullOrEmpty(Remark)) Respondents = "";
            // StarNum is stored in the RespondentsMobile column, and HasWXReview = 1 moves the
            // order into the "pj" list of GetOrderList.
            int rows = new sms_WorkOrderService().Update(ParamUpdate.Instance()
                    .Column("RespondentsMobile", StarNum)
                    .Column("Respondents", Respondents)
                    .Column("EvaluationCheck", EvaluationCheck)
                    .Column("HasWXReview", 1)
                    .Column("EvaluateTime", DateTime.Now)
                    .Column("HasConfirmFee", hasConfirm)
                    .AndWhere("WorkOrderID", WorkOrderID));
            // When WorkOrderID matches no row, rows is 0 and the caller gets "0" with HTTP 406.
            if (rows > 0)
            {
                APIUtility.AjaxSuccess("1", "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "提交异常!", HttpStatusCode.NotAcceptable, context);
            }
        }
    }
}
