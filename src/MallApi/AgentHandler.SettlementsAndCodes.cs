using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Web.WebAPI.API;
using Bralera.Utils;
using Bralera.Core;
using Newtonsoft.Json;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// Returns one page of the caller's service point's settled work orders with their
        /// products, plus totals across every matching order. The page size defaults to 20 and the
        /// page number to 1.
        /// </summary>
        public void GetSettlements(SecureWorker user, HttpContext context)
        {
            var service = new sms_WorkOrderService();
            var pageSize = 20;
            var pageNum = 1;
            // A CheckNum result of 0 keeps the default, so a pageSize of 0 still gives pages of
            // 20.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            var StartDate = context.Request["StartDate"];
            var EndDate = context.Request["EndDate"];
            var servicecode = context.Request["ServiceType"];
            // The worker's OrganizeCode, read from their enabled user row, limits both the page
            // query and the totals to that service point.
            var Organizecode = new sys_userService().GetModel(ParamQuery.Instance().
                            Select("OrganizeCode").AndWhere("UserCode", (object)user.WorkerCode).AndWhere("IsEnable", (object)1), true);
            // Work orders are grouped so that each one yields a single row. Its settlement fees
            // are summed, and isnull turns the sums into 0 when an order has no settlement rows.
            var param = ParamQuery.Instance().Select(@"A.WorkOrderID,wr.FinanceDate,H.DetailAddress,D.Name,B.Text as StatusName,A.ServiceType,C.Text as ServiceTypeName,A.FactoryWO,D.Mobile
,isnull( sum(E.MaintenanceFee),0) ProjectAmount,isnull( sum(E.MileageFee),0) MileageAllowance,ISNULL( sum(E.TotalMoney),0) TotalMoney")
                    .From(@" [dbo].[sms_WorkOrder] A
left join [dbo].[sys_code] B on A.Status = B.Code
left join [dbo].[sys_code] C on A.ServiceType = C.Code
left join [dbo].[sms_Consumer] D on A.ConsumerID = D.ConsumerID
left join [dbo].[sms_ConsumerAddress] H on A.ConsumerAddressID = H.ID
left join  [dbo].[sms_ServicePointWorkOrderSettlement] E on E.WorkOrderID = A.WorkOrderID
                    left join sms_WorkReview wr on A.WorkOrderID=wr.WorkOrderID
                           ")
                    .AndWhere("A.Status", "790")
                    .AndWhere("A.ServicePoint", (object)Organizecode.OrganizeCode)
                    .GroupBy(@"A.WorkOrderID,wr.FinanceDate,H.DetailAddress,D.Name,B.Text ,A.ServiceType,C.Text ,A.FactoryWO,D.Mobile");
            if (!string.IsNullOrEmpty(servicecode))
            {
                param.AndWhere("A.ServiceType", servicecode);
            }
            // With neither date given, only orders whose FinanceDate falls in the current calendar
            // month are returned.
            if (string.IsNullOrEmpty(StartDate) && string.IsNullOrEmpty(EndDate))
            {

                param.AndWhere("", "datediff(MONTH,wr.FinanceDate,GETDATE())=0 ", Cp.SQL);
            }

            if (!string.IsNullOrEmpty(StartDate))
            {
                param.AndWhere("wr.FinanceDate", StartDate, Cp.GreaterEqual);

            }
            if (!string.IsNullOrEmpty(EndDate))
            {
                // The end date moves forward one day so that rows financed during the chosen day
                // still pass the LessEqual test. An EndDate of midnight on day D becomes midnight
                // on D+1. Text that Convert.ToDateTime cannot parse throws here.
                DateTime newDate = Convert.ToDateTime(EndDate);
                newDate = newDate.AddDays(1);
                EndDate = newDate.ToString();
                param.AndWhere("wr.FinanceDate", EndDate, Cp.LessEqual);
            }

            // Rows are sorted newest finance date first before paging, so page 1 holds the latest
            // settlements.
            var dynamicList = service.GetDynamicListWithPaging(param.OrderBy("wr.FinanceDate DESC").Paging(pageNum, pageSize));
            List<object> rows = dynamicList.rows;
            //订单对应的产品
            var WorkOrderProducts = new List<object>();
            var wopService = new sms_WorkOrderProductsService();
            // Each row on the page loads its products by BillNo matching the WorkOrderID. That
            // means one query per order and another per product for its picture.
            if (dynamicList.total > 0)
            {
                foreach (dynamic item in rows)
                {
                    var model2 = wopService.GetDynamicList(ParamQuery.Instance().Select(" GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic ")
                  .From(" sms_WorkOrderProducts ").AndWhere("BillNo", item.WorkOrderID));
                    foreach (var itemC in model2)
                    {
                        //1、判断是否有图片
                        string imgpath = new sms_materialService().GetField<string>(ParamQuery.Instance().Select("pic").From("[dbo].[sms_material]").AndWhere("MaterialCode", itemC.GoodNo));
                        // A product with a material picture gets the configured ProductImg base
                        // prefixed, after every "Upload" substring is removed from the stored
                        // path.
                        if (!string.IsNullOrEmpty(imgpath))
                            itemC.ProductPic = ZConfig.GetOtherConfigString("ProductImg") + imgpath.Replace("Upload", "");
                    }
                    // Each work order row is paired with its product list.
                    WorkOrderProducts.Add(new { item, model2 });
                }
            }

            // The totals come from a separate grouped query rather than from the page. It receives
            // the end date already moved forward, so count and money cover every matching order.
            var list = service.GetAgentFinanceGroupList(servicecode, StartDate, EndDate, Organizecode.OrganizeCode);
            var settlementAmount = new
            {
                count = list.Sum(p => p.count),
                data = WorkOrderProducts,
                total = list,
                money = list.Sum(p => (decimal)p.money)
            };

            // The amount object is serialized with JsonAllStringConvert and sent as the success
            // payload.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(settlementAmount), "操作成功！", context);
        }

        /// <summary>
        /// Returns the enabled top-level codes of one code type, sorted by code, for use as a
        /// selection list.
        /// </summary>
        protected void SysCode(HttpContext context)
        {
            string servicecode = context.Request["servicecode"];
            if (string.IsNullOrEmpty(servicecode))
            {
                // A missing or empty servicecode is rejected with a NotImplemented status, and no
                // query runs.
                APIUtility.AjaxFail("0", "编码不能为空！", System.Net.HttpStatusCode.NotImplemented, context);
            }
            else
            {
                var result = new sys_codeService().GetDynamicList(ParamQuery.Instance().Select("Code,Text").AndWhere("CodeType", servicecode)
                                        .AndWhere("IsEnable", (object)"1").AndWhere("ParentCode", " (ParentCode='' or ParentCode is null) ", Cp.SQL).OrderBy(" code asc "));
                // A "全部" (all) entry with an empty Code is placed first, so clients can offer a
                // choice that applies no filter.
                result.Insert(0, new SelectItemCode { Code = "", Text = "全部" });

                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(result), "操作成功！", context);
            }
        }

    }
}
