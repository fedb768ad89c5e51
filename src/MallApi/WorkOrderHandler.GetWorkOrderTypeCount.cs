/*
 * Handles a request that takes a mobile number and an optional start date and returns repair
 * work-order counts as a JSON success response. It counts pending repair applications for that
 * mobile with its own query. It then finds consumers whose Mobile, Tel or Phone matches and loads
 * work orders for repair records created on or after the start date for those consumers. All later
 * tallies are done in memory on the loaded rows.
 */
using System.Collections.Generic;
using Bralera.Utils;
using System;
using System.Linq;
using System.Web;
using Bralera.Core;
using System.Net;
using Bralera.Models;


using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 订单相关接口
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        
        /// <summary>
        /// 查询工单情况统计，监狱
        /// </summary>
        /// <param name="context"></param>
        protected void GetWorkOrderTypeCount(HttpContext context)
        {

            string mobile = context.Request["mobile"];
            string start = context.Request["start"];

            // When no start is given, every work order created since this fixed date is
            // considered.
            if (String.IsNullOrEmpty(start))
                start = "2019-11-1 00:00:00";
            if (!String.IsNullOrEmpty(mobile))
            {
                Bralera.Models.sms_WorkOrderService workorserver = new Bralera.Models.sms_WorkOrderService();

                // The consumer filter is appended further down, so this query must not run until
                // that condition has been added.
                ParamQuery conds = ParamQuery.Instance()
                   .Select(@" B.HasWXReview,B.FinishDate,B.DistributeDate,B.Status")
                .From(@" sms_WXRepair A left join sms_WorkOrder B on B.WorkOrderID=A.WorkOrderId  ")
                .AndWhere("B.CreateDate", start, Cp.GreaterEqual);//报修


                int WxCount = new Models.sms_WXRepairService().GetField<int>(ParamQuery.Instance()
                .Select("count(*)")
                .From("sms_WXRepair")
                .AndWhere("Mobile", mobile.Trim())
                .AndWhere("ServiceStatus", "0")
                );//申请维修
                List<sms_Consumer> ConsumerList = new Models.sms_ConsumerService().GetModelList(ParamQuery.Instance()
                 .Select("ConsumerID")
                .From("sms_Consumer")
                .AndWhere("", string.Format("(Mobile ='{0}' or Tel like '%{0}%' or Phone like '%{0}%')", mobile.Trim().Replace("'", "''")), Cp.SQL)
                );
               //获取报修的客户ID
                string ConsumerIds = "";
                string whereIds = "";
                if (ConsumerList.Count > 0)
                {
                    foreach (var item in ConsumerList)
                    {

                        // For IDs 12 and 15 this builds "'12','15',", and the TrimEnd below gives
                        // "'12','15'".
                        ConsumerIds += "'" + item.ConsumerID + "',";
                    }
                    whereIds = "B.ConsumerID in ( " + ConsumerIds.TrimEnd(',') + ") ";
                    conds.AndWhere("B.ConsumerID", whereIds, Cp.SQL);
                }
                else {
                    conds.AndWhere("B.ConsumerID", "#");//为空返回数字为空时需要返回0，此固定条件恒为假
                }
                List<dynamic> DynamicList = workorserver.GetDynamicList(conds);


                // Rows with these two statuses are dropped first, so none of the counts below
                // include them.
                DynamicList = DynamicList.Where(p => p.Status != "789" && p.Status != "788").ToList();
                int fiveCount = DynamicList.Count(p => p.Status == "608" || p.Status == "731" || p.Status == "613");
                int sixCount = DynamicList.Count(p => p.DistributeDate != null && p.FinishDate == null);//已分配未完工
                // The one-year window is measured back from the current time, and this count and
                // the next split the same finished rows by HasWXReview.
                int sevenCount = DynamicList.Count(p => p.HasWXReview && p.FinishDate != null && p.FinishDate > DateTime.Now.AddYears(-1));//一年内完工已点评
                int eightCount = DynamicList.Count(p => !p.HasWXReview && p.FinishDate != null && p.FinishDate > DateTime.Now.AddYears(-1));//一年内完工待评论

                // These property names become the JSON keys in the response.
                var workorderlog = new { WxCount = WxCount, fiveCount = fiveCount, sixCount = sixCount, sevenCount = sevenCount, eightCount = eightCount };

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(workorderlog), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "未输入手机号!", HttpStatusCode.NotAcceptable, context);
            }
        }

    }

   
}
