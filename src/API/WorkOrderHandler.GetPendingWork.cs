/*
 * Returns a worker's pending work orders as one JSON page, each with its product list attached.
 * Paging, sort column, sort direction and an optional keyword come from the request and feed one
 * paged SQL query over the work orders and their joined tables. Each returned row then gets its
 * pending-type text and its products looked up, with product pictures resolved from material
 * records.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        #region 获取待定工单列表
        /// <summary>
        /// 获取待定工单列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetPendingWork(SecureWorker user, HttpContext context)
        {
            int pagesize = 10;
            int pagenum = 1;
            // When CheckNum yields 0 for a missing or unusable value, the default is kept, so an
            // absent pageSize gives 10.
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenum = CheckNum(context.Request["pageNum"]) == 0 ? pagenum : CheckNum(context.Request["pageNum"]);
            string sortWord = context.Request["sortWord"];
            // Only letters, digits, underscores and dots pass, because the column name is pasted
            // into ORDER BY; "A.ExpectDate" passes, while "Name desc" fails on the space and falls
            // back to PendingDate.
            if(string.IsNullOrEmpty(sortWord) || !Regex.IsMatch(sortWord, @"^[A-Za-z0-9_\.]+$"))
                sortWord = "PendingDate";
            string sort = context.Request["sort"];
            string keywords = context.Request["keywords"];
            if (!string.IsNullOrEmpty(keywords))
            {
                // Single quotes are doubled so the keyword can sit inside the quoted LIKE literals
                // below; for example, O'Neil becomes O''Neil.
                keywords = keywords.Trim().Replace("'", "''");
            }
            // Only "1" gives descending order; any other value, including none, gives ascending.
            if (sort == "0")
                sort = "asc";
            else if (sort == "1")
                sort = "desc";
            else
                sort = "asc";
            sms_WorkOrderService service = new sms_WorkOrderService();
            sms_WorkOrderProductsService sms_WorkOrderProductsService = new sms_WorkOrderProductsService();
            ParamQuery param = new ParamQuery();
            // UsedTime is divided by 60 and rounded to two places, so 90 becomes 1.50. Only rows
            // with one of the two listed statuses are returned.
            param =
                param.Select("A.WorkOrderID,A.DistributeDate, A.ExpectDate, A.ExpectTimeSlot,F.DetailAddress,A.PendingDate,A.PendingType,A.PendingApplyRemark,B.Name,D.Text as ServiceType,E.Code,E.Text as Status,A.WorkerAppointedTime,CAST(Round(convert(float,A.UsedTime)/convert(float,60,2),2) as numeric(10,2)) as WorkOrderUsedTime")
                    .From(
                        "sms_WorkOrder A Left JOIN sms_ConsumerAddress F on A.ConsumerAddressId=F.ID  LEFT JOIN sms_Consumer B on A.ConsumerID=B.ConsumerID left join dbo.sys_code D on A.ServiceType=D.Code left join  dbo.sys_code E on A.Status=E.Code ")
                    .AndWhere("A.WorkerID", user.WorkerCode).AndWhere("A.Status", "(A.Status='" + (int)Status.OrderHanging + "' or A.Status ='" + (int)Status.DoorReadyToVisit + "')", Cp.SQL).OrderBy(sortWord + " " + sort).Paging(pagenum, pagesize);
            if (!string.IsNullOrEmpty(keywords))
            {
                // A row matches when the keyword occurs anywhere in the consumer's name, any of
                // the phone fields, the address or the community name.
                param.AndWhere("", "(B.Name like '%" + keywords + "%' or B.Mobile like '%" + keywords + "%' or B.Tel like '%" + keywords + "%' or B.Phone like '%" + keywords + "%' or B.SpareMobile like '%" + keywords + "%' or F.DetailAddress like '%" + keywords + "%' or F.CommunityName like '%" + keywords + "%' )", Cp.SQL);
            }
            dynamic list = service.GetDynamicListWithPaging(param);
            List<dynamic> l = new List<dynamic>();
            if (list.total > 0)
            {
                foreach (var item in list.rows)
                {
                    // The stored pending-type code is replaced in place with its display text.
                    item.PendingType = new sys_codeService().GetTextByCode(item.PendingType);
                    // Products are linked to the order through BillNo.
                    var param1 = Core.ParamQuery.Instance().Select(" GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic ").From(" sms_WorkOrderProducts ").AndWhere("BillNo", item.WorkOrderID);
                    dynamic p1 = sms_WorkOrderProductsService.GetDynamicList(param1);
                    foreach (var dg in p1)
                    {
                        string dir = new sms_materialService().GetField<string>(Core.ParamQuery.Instance()
                            .Select("pic").From("[dbo].[sms_material]").AndWhere("MaterialCode", dg.GoodNo));
                        // When no material picture is found, the product keeps its own ProductPic.
                        // A found path such as "/Upload/a.jpg" becomes the configured ProductImg
                        // base followed by "/a.jpg".
                        if (!string.IsNullOrEmpty(dir))
                        {
                            dg.ProductPic = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg") + dir.Replace("Upload", "");
                        }
                    }
                    l.Add(new { jobslist = item, materialsList = p1 });
                }
            }
            // When no rows match, an empty array is sent.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(l), "操作成功！", context);

        }
        #endregion
    }
}
