/*
 * Serves the two worker-app actions for work orders in the BACK status. GetBackWork reads paging,
 * sort and keyword parameters and builds one ParamQuery joining work orders to address, consumer
 * and code tables, limited to the caller's WorkerCode and the BACK status. For each returned order
 * it then runs one query for its product lines and one per product for its picture, and sends back
 * order/product pairs as JSON. EditWorkOrderFeeback either forwards the request as a form post to
 * a configured remote handler when the "UseNetPort" setting is "1", or saves the FeedBack text
 * locally and answers success or failure.
 */
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单接口
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 追加工单【待反馈】
        /// </summary>
        public void GetBackWork(SecureWorker user, HttpContext context)
        {
            int pageSize = 10;
            int pageIndex = 1;
            // A CheckNum result of 0 keeps the default, so a missing or zero pageSize gives 10.
            // Any other value is used, and CheckNum is called a second time to read it.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageIndex = CheckNum(context.Request["pageNum"]) == 0 ? pageIndex : CheckNum(context.Request["pageNum"]);
            string sortWord = context.Request["sortWord"];
            // sortWord is joined straight into the ORDER BY text, so only letters, digits,
            // underscores and dots are accepted. An empty or non-matching value falls back to
            // DistributeDate.
            if (string.IsNullOrEmpty(sortWord) || !System.Text.RegularExpressions.Regex.IsMatch(sortWord, @"^[A-Za-z0-9_\.]+$")) sortWord = "DistributeDate";
            string Sort = context.Request["sort"];
            string keyword = context.Request["keywords"];
            if (!string.IsNullOrEmpty(keyword))
            {
                // Each single quote is doubled because the keyword is later placed inside quoted
                // LIKE literals in the SQL text.
                keyword = keyword.Trim().Replace("'", "''");
            }
            // "0" maps to asc and "1" to desc. Anything else, including a missing value, maps to
            // asc.
            if (Sort == "0") Sort = "asc";
            else if (Sort == "1") Sort = "desc";
            else Sort = "asc";
            sms_WorkOrderService bll = new sms_WorkOrderService();
            sms_WorkOrderProductsService pro = new sms_WorkOrderProductsService();
            ParamQuery pu = new ParamQuery();
            // WorkOrderUsedTime is UsedTime divided by 60, rounded to two decimals; for example,
            // 135 becomes 2.25.
            pu = pu.Select("A.WorkOrderID,A.DistributeDate, A.ExpectDate, A.ExpectTimeSlot,A.BackDateTime,A.BackType,A.BackRemark,F.DetailAddress,B.Name,D.Text as ServiceType,E.Code,E.Text as Status,A.WorkerAppointedTime,CAST(Round(convert(float,A.UsedTime)/convert(float,60,2),2) as numeric(10,2)) as WorkOrderUsedTime")
                .From(@"sms_WorkOrder A Left JOIN sms_ConsumerAddress F on A.ConsumerAddressId=F.ID  LEFT JOIN sms_Consumer B on A.ConsumerID=B.ConsumerID left join dbo.sys_code D on A.ServiceType=D.Code left join  dbo.sys_code E on A.Status=E.Code ")
                .AndWhere("WorkerID", user.WorkerCode)
                .AndWhere("A.Status", WorkOrderStatus.BACK.ToString())
                .OrderBy(sortWord + " " + Sort)
                .Paging(pageIndex, pageSize);
            if (!string.IsNullOrEmpty(keyword))
            {
                // The whole OR condition is passed as clause text with an empty column name. It
                // matches the keyword anywhere in the consumer's name, phone fields, detail
                // address or community name.
                pu.AndWhere("", "(B.Name like '%" + keyword + "%' or B.Mobile like '%" + keyword + "%' or B.Tel like '%" + keyword + "%' or B.Phone like '%" + keyword + "%' or B.SpareMobile like '%" + keyword + "%' or F.DetailAddress like '%" + keyword + "%' or F.CommunityName like '%" + keyword + "%' )", Cp.SQL);
            }
#pragma warning disable CS0618 // 类型或成员已过时
            dynamic obj = bll.GetDynamicListWithPaging(pu);
#pragma warning restore CS0618 // 类型或成员已过时
            List<object> result = new List<object>();
            // When total is 0, result stays an empty list and is still returned as a success.
            if (obj.total > 0)
            {
                foreach (var item in obj.rows)
                {
                    // The stored BackType code is replaced by its display text from sys_code
                    // before serialization.
                    item.BackType = new Bralera.Models.sys_codeService().GetTextByCode(item.BackType);
                    // Product lines are linked to the order through BillNo equal to WorkOrderID,
                    // so one query runs per order.
                    dynamic data = pro.GetDynamicList(ParamQuery.Instance().Select(" GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic ")
                                                                                  .From(" sms_WorkOrderProducts ")
                                                                                  .AndWhere("BillNo", item.WorkOrderID));
                    foreach (var item2 in data)
                    {
                        string res = new sms_materialService().GetField<string>(ParamQuery.Instance().Select("pic")
                                                                                            .From(@"[dbo].[sms_material]")
                                                                                            .AndWhere("MaterialCode", item2.GoodNo));
                        if (!string.IsNullOrEmpty(res))
                        {
                            // Every "Upload" in the stored path is removed and the rest is
                            // appended to the ProductImg prefix, so "Upload/a.jpg" becomes prefix
                            // + "/a.jpg". If no picture is found, the row's own ProductPic is
                            // kept.
                            item2.ProductPic = Utils.ZConfig.GetOtherConfigString("ProductImg") + res.Replace("Upload", "");
                        }
                    }
                    result.Add(new
                    {
                        order = item,
                        product = data
                    });
                }
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
        }
        /// <summary>
        /// 追加工 反馈上门时间
        /// </summary>
        public void EditWorkOrderFeeback(SecureWorker user, HttpContext context)
        {
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // Only Remark and FeedBack are URL-encoded; the other values are passed on as
                // received. The remote response body is written back unchanged.
                string result = WebRequestHelper.PostData("AppointDate=" + context.Request["AppointDate"] + "&TimeSlot=" + context.Request["TimeSlot"] + "&WorkOrderID=" + context.Request["WorkOrderID"] + "&Remark=" + HttpUtility.UrlEncode(context.Request["Remark"]) + "&FeedBack=" + HttpUtility.UrlEncode(context.Request["FeedBack"]) + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                // In the local branch, only the FeedBack field is stored, as the remark.
                string Remark = context.Request["FeedBack"];
                string WorkOrderID = context.Request["WorkOrderID"];
                if (string.IsNullOrEmpty(WorkOrderID))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                int result = new sms_WorkOrderService().UpdateWorkOrderFeedBack(WorkOrderID, Remark);
                // A positive return counts as success. Zero or less gives code -1 with HTTP 406.
                if (result > 0)
                {
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
                }
                else
                {
                    APIUtility.AjaxFail("-1", "预约失败,稍后再试", HttpStatusCode.NotAcceptable, context);
                }
            } 
        }
    }
}
