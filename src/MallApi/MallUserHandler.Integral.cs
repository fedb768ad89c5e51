/*
 * Serves two handlers that look up a customer's points by a phone number taken from the request.
 * Each first finds a non-deleted consumer whose Mobile, tel, Phone or SpareMobile column equals
 * that number. One then pages through that consumer's points history, and the other returns the
 * stored points balance. A missing number fails with NotAcceptable, while an unknown customer
 * still gets a success reply with empty or zero data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using System.Net;
using Bralera.Core;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class MallUserHandler : MallBaseHandler
    {
        #region 积分明细
        /// <summary>
        /// 积分明细
        /// </summary>
        /// <param name="context"></param>
        protected void GetIntegralList(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            // A CheckNum result of 0 falls back to the defaults, page size 20 and page 1, so an
            // empty or absent pageSize gives 20.
            int pageSize = CheckNum(context.Request["pageSize"]) == 0 ? 20 : CheckNum(context.Request["pageSize"]);
            int pageNum = CheckNum(context.Request["pageNum"]) == 0 ? 1 : CheckNum(context.Request["pageNum"]);
            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "客户号码不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Single quotes are doubled because the number is placed inside quoted literals in the
            // raw SQL condition built on the next line.
            string safeMobile = Mobile.Replace("'", "''");
            dynamic dynamicConsumerID = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().Select("ConsumerID,ConsumerIntegral").AndWhere("", $"(Mobile='{safeMobile}' or tel='{safeMobile}' or Phone='{safeMobile}' or SpareMobile='{safeMobile}')", Cp.SQL).AndWhere("Deleted", 0), true);
            if (dynamicConsumerID == null)
            {
                // When no consumer matches, the reply is a success with no rows and total 0 rather
                // than an error.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { rows = new List<object>(), total = 0 }), "操作成功", context);
                return;
            }

            ParamQuery query = ParamQuery.Instance().Select("Intime,Description,DoJiFen").AndWhere("InAcc", dynamicConsumerID.ConsumerID).AndWhere("DeleteFlag", 0).AndWhere("InAcc", dynamicConsumerID.ConsumerID);
            // Rows are sorted by Intime descending before paging, so page 1 holds the newest
            // entries.
            var value = new sms_ConsumerIntegralHistoryService().GetDynamicListWithPaging(query.Paging(pageNum, pageSize).OrderBy("Intime desc"));
            foreach (var item in value.rows)
            {
                // Each Intime is rewritten as a date-only string in yyyy-MM-dd form.
                item.Intime = Convert.ToDateTime(item.Intime).ToString("yyyy-MM-dd");
            }
            // total carries the consumer's ConsumerIntegral balance, or 0 when it is null, not the
            // number of history rows, and rows holds the whole paging result.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { rows = value, total = dynamicConsumerID.ConsumerIntegral ?? 0 }), "操作成功", context);
        }
        #endregion

        #region 用户积分
        /// <summary>
        /// 用户积分
        /// </summary>
        /// <param name="context"></param>
        protected void GetUserIntegral(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "客户号码不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string safeMobile = Mobile.Replace("'", "''");
            dynamic dynamicConsumerID = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().Select("ConsumerID,ConsumerIntegral").AndWhere("", $"(Mobile='{safeMobile}' or tel='{safeMobile}' or Phone='{safeMobile}' or SpareMobile='{safeMobile}')", Cp.SQL).AndWhere("Deleted", 0), true);
            if (dynamicConsumerID == null)
            {
                // An unknown customer gets a balance of "0" with a success status.
                APIUtility.AjaxSuccess(0.ToString(), "操作成功", context);
                return;
            }
            // The balance is sent as a string, and a null balance becomes "0".
            APIUtility.AjaxSuccess((dynamicConsumerID.ConsumerIntegral ?? 0) + "", "操作成功", context);
        }

        #endregion


    }
}
