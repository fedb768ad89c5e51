
/*
 * Returns one page of work orders in status "790" for the calling worker, each with summed
 * settlement fees, its products with picture URLs and masked phone numbers, plus summary groups
 * and a money total. The caller's organisation is looked up first, and its NetPointType and
 * IsStationLeader decide whose settlement rows are summed (the whole organisation or the worker
 * alone) and which summary method is called. Request parameters narrow the query by service type
 * and by the calendar month of the expected or finish date. Each row on the page then gets further
 * per-row queries, and everything goes out as one JSON success response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>A new, empty query each time it is read.</summary>
        private ParamQuery Q => ParamQuery.Instance();

        /// <summary>
        /// 获取结算单列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetSettlements(SecureWorker user, HttpContext context)
        {
            var svr = new sms_WorkOrderService();
            var pageSize = 20; var pageNum = 1;
            // A missing or zero value (as CheckNum reports it) keeps the default of 20 rows per
            // page, and likewise page 1 below.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            // The ?? only replaces null: an empty string passes through and then matches neither
            // "expecttime" nor "finishtime", so no date filter is applied.
            var DateSelect = context.Request["DateSelect"] ?? "finishtime";
            var DateMonth = context.Request["DateMonth"] ?? "thismonth";
            var ServiceType = context.Request["ServiceType"];
            // Q builds a fresh query on every read, so q is the one instance that collects the
            // list query, while the organisation lookup below uses its own separate query.
            ParamQuery q = Q;
            // Joins the worker to its organisation by OrganizeName = OrganizeCode to get the
            // organisation columns and the worker's IsStationLeader flag; a null result sends the
            // request down the single-worker branches.
            var org = new sys_organizeService().GetDynamic(Q.Select("b.*,a.IsStationLeader").From("sms_worker a left join sys_organize b on a.OrganizeName=b.OrganizeCode")
                .AndWhere("a.WorkerCode", user.WorkerCode), true);

            // Only NetPointType "02" or "03" can see organisation-wide data, and then only for a
            // station leader.
            if (org != null && (org.NetPointType == "02" || org.NetPointType == "03"))
            {
                if (org.IsStationLeader != null && org.IsStationLeader)
                {
                    // The leader variant filters settlement rows on E.ParentOrganize, so the sums
                    // cover every worker under the organisation; the two other variants differ
                    // only in filtering on E.WorkerID. The GROUP BY collapses the joined
                    // settlement rows to one row per work order, and isnull turns a work order
                    // with no matching sums into 0.
                    q.Select("A.ExpectDate,A.IsInContract,A.FinishDate,A.WorkerAppointDate,D.Mobile,D.Tel,D.Phone,D.SpareMobile, A.WorkOrderID,ca.DetailAddress,D.Name,B.Text as StatusName,A.ServiceType,C.Text as ServiceTypeName,A.FactoryWO\r\n,isnull( sum(E.ProjectAmount),0) ProjectAmount,isnull( sum(E.DoorSubsidies),0) DoorSubsidies,isnull(sum(E.WithholdingPayment),0) WithholdingPayment,isnull( sum(E.MileageAllowance),0) MileageAllowance,isnull(sum(E.MaterialFee),0) MaterialFee,isnull(sum(E.AccessoriesSettlement),0) AccessoriesSettlement,isnull( sum(E.MaintenanceFee),0) MaintenanceFee,ISNULL( sum(E.DeviceFee),0) DeviceFee,ISNULL( sum(E.PackageFee),0) PackageFee,ISNULL( sum(E.DoorFee),0) DoorFee,ISNULL( sum(E.TotalMoney),0) TotalMoney")
                   .From(" [dbo].[sms_WorkOrder] A\r\nleft join [dbo].[sys_code] B on A.Status = B.Code\r\nleft join [dbo].[sys_code] C on A.ServiceType = C.Code\r\nleft join [dbo].[sms_Consumer] D on A.ConsumerID = D.ConsumerID\r\nleft join  [dbo].[sms_WorkerSettlementStandard] E on E.WorkOrderID = A.WorkOrderID\r\nleft join sms_ConsumerAddress ca on ca.ID=A.ConsumerAddressID")
                   .AndWhere("A.Status", "790").AndWhere("E.ParentOrganize", org.OrganizeCode)
                   .GroupBy("A.ExpectDate,A.IsInContract,A.FinishDate,A.WorkerAppointDate,D.Mobile,D.Tel,D.Phone,D.SpareMobile,A.WorkOrderID,A.FinanceDate,ca.DetailAddress,D.Name,B.Text " +
                   ",A.ServiceType,C.Text ,A.FactoryWO,D.Mobile");
                }
                else
                {
                    q.Select("A.ExpectDate,A.IsInContract,A.FinishDate,A.WorkerAppointDate,D.Mobile,D.Tel,D.Phone,D.SpareMobile, A.WorkOrderID,ca.DetailAddress,D.Name,B.Text as StatusName,A.ServiceType,C.Text as ServiceTypeName,A.FactoryWO\r\n,isnull( sum(E.ProjectAmount),0) ProjectAmount,isnull( sum(E.DoorSubsidies),0) DoorSubsidies,isnull(sum(E.WithholdingPayment),0) WithholdingPayment,isnull( sum(E.MileageAllowance),0) MileageAllowance,isnull(sum(E.MaterialFee),0) MaterialFee,isnull(sum(E.AccessoriesSettlement),0) AccessoriesSettlement,isnull( sum(E.MaintenanceFee),0) MaintenanceFee,ISNULL( sum(E.DeviceFee),0) DeviceFee,ISNULL( sum(E.PackageFee),0) PackageFee,ISNULL( sum(E.DoorFee),0) DoorFee,ISNULL( sum(E.TotalMoney),0) TotalMoney")
                   .From(" [dbo].[sms_WorkOrder] A\r\nleft join [dbo].[sys_code] B on A.Status = B.Code\r\nleft join [dbo].[sys_code] C on A.ServiceType = C.Code\r\nleft join [dbo].[sms_Consumer] D on A.ConsumerID = D.ConsumerID\r\nleft join  [dbo].[sms_WorkerSettlementStandard] E on E.WorkOrderID = A.WorkOrderID\r\nleft join sms_ConsumerAddress ca on ca.ID=A.ConsumerAddressID")
                   .AndWhere("A.Status", "790").AndWhere("E.WorkerID", user.WorkerCode)
                   .GroupBy("A.ExpectDate,A.IsInContract,A.FinishDate,A.WorkerAppointDate,D.Mobile,D.Tel,D.Phone,D.SpareMobile,A.WorkOrderID,A.FinanceDate,ca.DetailAddress,D.Name,B.Text " +
                   ",A.ServiceType,C.Text ,A.FactoryWO,D.Mobile");
                }
            }
            else
            {
                q.Select("A.ExpectDate,A.IsInContract,A.FinishDate,A.WorkerAppointDate,D.Mobile,D.Tel,D.Phone,D.SpareMobile, A.WorkOrderID,ca.DetailAddress,D.Name,B.Text as StatusName,A.ServiceType,C.Text as ServiceTypeName,A.FactoryWO\r\n,isnull( sum(E.ProjectAmount),0) ProjectAmount,isnull( sum(E.DoorSubsidies),0) DoorSubsidies,isnull(sum(E.WithholdingPayment),0) WithholdingPayment,isnull( sum(E.MileageAllowance),0) MileageAllowance,isnull(sum(E.MaterialFee),0) MaterialFee,isnull(sum(E.AccessoriesSettlement),0) AccessoriesSettlement,isnull( sum(E.MaintenanceFee),0) MaintenanceFee,ISNULL( sum(E.DeviceFee),0) DeviceFee,ISNULL( sum(E.PackageFee),0) PackageFee,ISNULL( sum(E.DoorFee),0) DoorFee,ISNULL( sum(E.TotalMoney),0) TotalMoney")
                  .From(" [dbo].[sms_WorkOrder] A\r\nleft join [dbo].[sys_code] B on A.Status = B.Code\r\nleft join [dbo].[sys_code] C on A.ServiceType = C.Code\r\nleft join [dbo].[sms_Consumer] D on A.ConsumerID = D.ConsumerID\r\nleft join  [dbo].[sms_WorkerSettlementStandard] E on E.WorkOrderID = A.WorkOrderID\r\nleft join sms_ConsumerAddress ca on ca.ID=A.ConsumerAddressID")
                  .AndWhere("A.Status", "790").AndWhere("E.WorkerID", user.WorkerCode)
                  .GroupBy("A.ExpectDate,A.IsInContract,A.FinishDate,A.WorkerAppointDate,D.Mobile,D.Tel,D.Phone,D.SpareMobile,A.WorkOrderID,A.FinanceDate,ca.DetailAddress,D.Name,B.Text " +
                  ",A.ServiceType,C.Text ,A.FactoryWO,D.Mobile");
            }


            if (!string.IsNullOrEmpty(ServiceType))
            {
                q.AndWhere("A.ServiceType", ServiceType);
            }
            // The date filters compare calendar months, not day spans: datediff(MONTH, date,
            // GETDATE()) is 0 for any date in the current month and 1 for any date in the previous
            // month, whatever the day. A DateMonth other than "thismonth" or "lastmonth" adds no
            // date condition.
            if (!string.IsNullOrEmpty(DateSelect) && DateSelect == "expecttime")
            {
                if (!string.IsNullOrEmpty(DateMonth) && DateMonth == "thismonth")
                {
                    q.AndWhere("", "datediff(MONTH,A.ExpectDate,GETDATE())=0 ", Cp.SQL);
                }
                else if (!string.IsNullOrEmpty(DateMonth) && DateMonth == "lastmonth")
                {
                    q.AndWhere("", "datediff(MONTH,A.ExpectDate,GETDATE())=1 ", Cp.SQL);
                }
            }
            if (!string.IsNullOrEmpty(DateSelect) && DateSelect == "finishtime")
            {
                if (!string.IsNullOrEmpty(DateMonth) && DateMonth == "thismonth")
                {
                    q.AndWhere("", "datediff(MONTH,A.FinishDate,GETDATE())=0 ", Cp.SQL);
                }
                else if (!string.IsNullOrEmpty(DateMonth) && DateMonth == "lastmonth")
                {
                    q.AndWhere("", "datediff(MONTH,A.FinishDate,GETDATE())=1 ", Cp.SQL);
                }

            }

            // Ordering by ExpectDate is applied before paging so page boundaries stay stable;
            // dt.total is the match count and dt.rows holds only the requested page.
            var dt = svr.GetDynamicListWithPaging(q.OrderBy("A.ExpectDate ASC").Paging(pageNum, pageSize));
            List<object> rows = dt.rows; var rows2 = new List<object>(); var p1 = new sms_WorkOrderProductsService();

            if (dt.total > 0)
            {
                foreach (dynamic item in rows)
                {
                    // Non-leader workers in a "02"/"03" organisation get ProjectAmount,
                    // DoorSubsidies and TotalMoney blanked to 0 in each returned row, while the
                    // other fee columns are left as summed.
                    if (org != null && (org.NetPointType == "02" || org.NetPointType == "03") && org.IsStationLeader != null && !org.IsStationLeader)
                    {
                        item.ProjectAmount = 0;
                        item.DoorSubsidies = 0;
                        item.TotalMoney = 0;
                    }

                    var namelist = new List<object>();
                    //图片处理
                    var list = p1.GetDynamicList(Q.Select(@" GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic ").From(@" sms_WorkOrderProducts ").AndWhere("BillNo", item.WorkOrderID));

                    foreach (var p in list)
                    {
                        // Each product then costs one more query, fetching its picture path from
                        // the material table by GoodNo.
                        string ProductPic = new sms_materialService().GetField<string>(Q.Select(@"pic").From("[dbo].[sms_material]").AndWhere("MaterialCode", p.GoodNo));
                        if (!string.IsNullOrEmpty(ProductPic))
                        {
                            // The configured ProductImg prefix is joined to the stored path after
                            // removing every "Upload" in it; an empty or missing pic leaves
                            // ProductPic as read from the product row.
                            p.ProductPic = ZConfig.GetOtherConfigString("ProductImg") + ProductPic.Replace("Upload", "");
                        }
                    }
                    //手机号处理
                    var p2 = item.Mobile + "," + item.Tel + "," + item.Phone + "," + item.SpareMobile;
                    // The four number fields are joined with commas and split again, so a missing
                    // field becomes an empty entry that the loop below skips.
                    var ph = p2.Split(',');
                    // GetCallListState receives all four numbers and returns a single number; only
                    // the entry equal to it is flagged phone = true.
                    var callState = new sms_CallInfoListService().GetCallListState(item.Mobile, item.Tel, item.Phone, item.SpareMobile);

                    for (int i = 0; i < ph.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(ph[i]))
                        {
                            // The pattern keeps the first 3 and last 4 of an 11-digit run and
                            // stars the middle: 13812345678 becomes 138****5678. A string with no
                            // 11-digit run is shown unchanged, while value still carries the
                            // unmasked number.
                            string mobile = string.IsNullOrEmpty(ph[i]) ? "" : Regex.Replace(ph[i], "(\\d{3})\\d{4}(\\d{4})", "$1****$2");
                            if (!string.IsNullOrEmpty(callState) && ph[i] == callState)
                            {
                                namelist.Add(new { name = mobile, value = ph[i], phone = true });
                            }
                            else
                            {
                                namelist.Add(new { name = mobile, value = ph[i], phone = false });
                            }
                        }
                    }
                    // Each output row bundles the masked numbers (L), the work order row itself
                    // (N) and its product list (P).
                    rows2.Add(new { L = namelist, N = item, P = list });
                }
            }
            // The summary branch repeats the organisation check above, so leaders get
            // organisation-wide groups keyed by OrganizeCode and everyone else gets groups keyed
            // by their WorkerCode, built from the same ServiceType, DateSelect and DateMonth
            // values.
            if (org != null && (org.NetPointType == "02" || org.NetPointType == "03"))
            {
                if (org.IsStationLeader != null && org.IsStationLeader)
                {
                    List<dynamic> rows1 = svr.GetFinanceLeaderGroupList(ServiceType, DateSelect, DateMonth, org.OrganizeCode);
                    // count adds up the count field of every group and money adds up its money
                    // field as decimal; both are computed from rows1 even when the page itself is
                    // empty.
                    var p = new { count = rows1.Sum(x => x.count), d = rows2, l = rows1, money = org.IsStationLeader ? rows1.Sum(x => (decimal)x.money) : 0 };
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(p), "操作成功！", context);
                }
                else
                {
                    var rows1 = svr.GetFinanceGroupList(ServiceType, DateSelect, DateMonth, user.WorkerCode);
                    // This money total is summed from the groups as returned and is not zeroed the
                    // way the per-row amounts are for non-leaders.
                    var p = new { count = rows1.Sum(x => x.count), d = rows2, l = rows1, money = rows1.Sum(x => (decimal)x.money) };
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(p), "操作成功！", context);
                }
            }
            else
            {
                var rows1 = svr.GetFinanceGroupList(ServiceType, DateSelect, DateMonth, user.WorkerCode);
                // Workers outside a "02"/"03" organisation, or with no organisation found, get the
                // same per-worker summary and response shape as non-leaders.
                var p = new { count = rows1.Sum(x => x.count), d = rows2, l = rows1, money = rows1.Sum(x => (decimal)x.money) };
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(p), "操作成功！", context);
            }
        }
    }
}
