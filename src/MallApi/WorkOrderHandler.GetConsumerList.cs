/*
 * Returns the customers recommended by a given mobile number, optionally narrowed by a keyword
 * matched against each customer's logon mobile or name, with repair-order figures added to each
 * row. One query reads the recommendation rows with placeholder columns. Then, for each row that
 * has a logon mobile, that customer's repair orders are read newest first and fill in commission,
 * order count, order amount and last order time, and the name is read again from sms_consumer. The
 * finished list is serialized and returned through APIUtility.AjaxSuccess.
 */
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Core;
using Bralera.Web.WebAPI.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler 
    {
        /// <summary>
        /// 查询客户列表
        /// </summary>
        public void GetConsumerList(HttpContext context)
        {
            string mobile = context.Request["Mobile"];
            string title = context.Request["title"] ?? "";
            ParamQuery param = ParamQuery.Instance()
                .Select("A.RecommendMobile,A.LogonMobile,A.LogonDate,'' as commission,'' as orderCount,'' as orderAmount,B.Name,'' as LastTime")
                .From("sms_ConsumerRecommend A OUTER APPLY (SELECT TOP 1 Name FROM sms_consumer WHERE Mobile = A.LogonMobile) B")
                .AndWhere("A.RecommendMobile", mobile)
                .AndWhere("A.PlatType", null, Cp.FitNULL);
            if (!String.IsNullOrWhiteSpace(title))
            {
                // Doubling single quotes keeps the keyword inside the quoted like patterns of the
                // raw SQL condition.
                string keyword = title.Replace("'", "''");
                param = param.AndWhere("", "(A.LogonMobile like '%" + keyword + "%' or B.Name like '%" + keyword + "%')", Cp.SQL);
            }
            List<dynamic> list = new sms_ConsumerRecommendService().GetDynamicList(param);
            if (list.Any())
            {

                foreach (var item in list)
                {
                    decimal commission = 0;
                    decimal orderCount = 0;
                    decimal orderAmount = 0;
                    if (item.LogonMobile != null)
                    {
                        List<dynamic> list2 = new sms_WXRepairService().GetDynamicList(ParamQuery.Instance().Select("Mobile,totalPrice,couponPrice,CreateDate").OrderBy("CreateDate desc").AndWhere("Mobile", item.LogonMobile));
                        if (list2.Any())
                        {
                            // The orders are sorted by CreateDate descending, so the first one is
                            // the latest order.
                            item.LastTime = list2.First().CreateDate;
                            foreach (var it in list2)
                            {
                                decimal totalPrice = 0;
                                decimal couponPrice = 0;
                                if (it.totalPrice != null)
                                {
                                    totalPrice = it.totalPrice;
                                }
                                if (it.couponPrice != null)
                                {
                                    couponPrice = it.couponPrice;
                                }
                                // A null price counts as 0; commission is 5% of total minus
                                // coupon, e.g. 100 and 10 add 4.5.
                                commission = commission + ((totalPrice - couponPrice) * 0.05M);
                            }
                            commission = Math.Round(commission, 2);
                            orderCount = list2.Count();
                            // Multiplying by 20 undoes the 5% using the rounded commission, so 4.5
                            // gives 90; without orders orderAmount stays an empty string.
                            orderAmount = commission * 20;
                            item.orderAmount = orderAmount;//金额
                        }
                        item.commission = commission;//佣金
                        item.orderCount = orderCount;//订单量
                        dynamic data = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().Select("top 1 Mobile,Name").AndWhere("Mobile", item.LogonMobile));
                        if (data != null)
                        {
                            // Name is replaced only when a consumer row matches the logon mobile.
                            item.Name = data.Name;
                        }
                    }
                }
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

    }
}
