/*
 * Builds the recommendation summary for the mobile number in the request. It loads consumer
 * recommendation records whose RecommendMobile matches and whose PlatType is null, then gathers
 * their LogonMobile values into one comma list. That list selects repair orders, and 5% of each
 * order's total minus coupon is added up. The count of records, the rounded earnings and the order
 * count are returned as JSON.
 */
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;
using Bralera.Models;
using System;
using System.Linq;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>
        /// 推荐记录首页
        /// </summary>
        /// <param name="context"></param>
        public void GetRecommendIndex(HttpContext context)
        {
            //手机号
            string Mobile = context.Request["Mobile"];
            //返回结果
            //1.推荐人数
            int RecommendNum = 0;
            //2.推荐收益金额
            decimal RecommendPrice = 0;
            //3.推荐成功订单数量
            decimal SendOrderNum = 0;

            var listShops = new sms_ConsumerRecommendService().GetDynamicList(ParamQuery.Instance().Select("RecommendMobile,LogonMobile,LogonDate")
               .AndWhere("RecommendMobile", Mobile)
               .AndWhere("PlatType", null, Cp.FitNULL));
            // With no matching records, all three results stay 0 and the repair query never runs.
            if (listShops.Any())
            {
                //推送人数
                RecommendNum = listShops.Count();
                var LogonMobile = string.Empty;
                foreach (dynamic item in listShops)
                {
                    LogonMobile += item.LogonMobile + ",";
                }
                // Drops the comma left by the loop, so "a,b," becomes "a,b".
                if (LogonMobile.EndsWith(","))
                {
                    LogonMobile = LogonMobile.Substring(0, LogonMobile.Length - 1);
                }

                // The cleaned list is the value for the Cp.In filter on Mobile below.
                LogonMobile = ApiUtils.StringToDeleteSQLNoBrace(LogonMobile);

                //维修工单
                var listWXRepair = new sms_WXRepairService().GetDynamicList(ParamQuery.Instance().Select("Mobile,totalPrice,couponPrice")
                   .AndWhere("Mobile", LogonMobile, Cp.In)
                   .AndWhere("totalPrice", LogonMobile, Cp.NotFitNULL));
                if (listWXRepair.Any())
                {
                    foreach (dynamic item in listWXRepair)
                    {
                        decimal total = 0;
                        decimal coupon = 0;

                        // A null price counts as 0, so a missing coupon leaves the full total.
                        if (item.totalPrice != null)
                        {
                            total = item.totalPrice;
                        }

                        if (item.couponPrice != null)
                        {
                            coupon = item.couponPrice;
                        }

                        // For a total of 200 and a coupon of 20, this adds (200 - 20) * 0.05 = 9.
                        RecommendPrice = RecommendPrice + ((total - coupon) * (decimal)0.05);

                    }

                    // Every returned repair order is counted, even one whose total minus coupon is
                    // 0.
                    SendOrderNum = listWXRepair.Count();
                }


                // Rounding runs only when recommendation records exist; otherwise the value is
                // still 0.
                RecommendPrice = Math.Round(RecommendPrice, 2);
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                RecommendNum = RecommendNum,
                RecommendPrice = RecommendPrice,
                SendOrderNum = SendOrderNum,
            }),
                 "操作成功", context);
        }
    }
}
