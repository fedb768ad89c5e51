/*
 * Answers a request for one consumer's work orders of one service type, found by a phone number
 * that may sit in any of four contact columns. It reads the number, type and paging values from
 * the request, and sends a 406 failure if the number or type is missing. Otherwise it runs a paged
 * query joining work order, consumer, address and status code, and writes the rows as a hand-built
 * JSON array.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Net;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 获取工单列表
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>
        /// 获取消费者工单接口
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetUserWorkOrderList(HttpContext context,string sign)
        {
            //客户号码
            string Mobile = (context.Request["Mobile"] ?? "").Trim();
            //工单类型
            string ServiceType = context.Request["ServiceType"];
            //分页数条数
            int pageSize = context.Request["pageSize"] == null ? 20 : Convert.ToInt32(context.Request["pageSize"]);
            //当前页
            int pageIndex = context.Request["pageNum"] == null ? 1 : Convert.ToInt32(context.Request["pageNum"]);
            // The number was trimmed above, so a value of only spaces is rejected here too.
            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "客户号码不能为空", HttpStatusCode.NotAcceptable, context);
                // Returning after the failure keeps the method from writing a second response.
                return;
            }
            if (string.IsNullOrEmpty(ServiceType))
            {
                APIUtility.AjaxFail("0", "工单类型不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string OrderBy = "A.CreateDate desc";
            // Single quotes in the number are doubled before it is put into all four comparisons,
            // so one input can match Mobile, Tel, Phone or SpareMobile.
            var query = ParamQuery.Instance()
                .Select("B.Mobile,B.Tel,B.Phone,B.SpareMobile,B.Name,C.DetailAddress,D.Text as StatusName,A.WorkOrderID,A.CreateDate")
                .From("sms_WorkOrder A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId left join sys_code D on D.Code=A.Status ")
                .AndWhere("A.ServiceType", ServiceType)
                .AndWhere("", string.Format(" (B.Mobile='{0}' or B.Tel='{0}' or B.Phone='{0}' or B.SpareMobile='{0}')", Mobile.Replace("'", "''")), where => Cp.SQL(where))
                .Paging(pageIndex, pageSize)
                .OrderBy(OrderBy);
            var data = new sms_WorkOrderService().GetDynamicListWithPaging(query);
            string jsonres = "[";
            if (data != null && data.rows.Count > 0)
            {
                foreach (var item in data.rows)
                {
                    // Only Name and DetailAddress go through JsonText; the other fields are
                    // inserted as they are.
                    jsonres += "{ \"Mobile\":\"" + item.Mobile + "\" , \"Tel\":\"" + item.Tel + "\" , \"Phone\":\"" + item.Phone + "\" , \"SpareMobile\":\"" + item.SpareMobile + "\" , \"Name\":\"" + JsonText(item.Name) + "\", \"DetailAddress\":\"" + JsonText(item.DetailAddress) + "\", \"StatusName\":\"" + item.StatusName + "\", \"WorkOrderID\":\"" + item.WorkOrderID + "\", \"CreateDate\":\"" + item.CreateDate + "\"},";
                }
            }
            // Trimming the last comma closes the array, so no rows gives "[]".
            jsonres = jsonres.TrimEnd(',') + "]";
            // Success is wrapped with status 0 and info "ok".
            context.Response.Write("{\"data\":" + jsonres + ",\"info\":\"ok\",\"status\":0}");
        }
    }
}
