/*
 * Three request handlers report totals for one period for the caller's organization: procurement
 * and stock movement, retail sales, and agent commissions. Each one reads Type and Date from the
 * request and strips Date down to date characters, failing if nothing is left. It then looks up
 * the enabled system user whose UserCode equals the worker code, and that user's OrganizeCode
 * scopes every query. Next it builds several aggregate queries that each return one value, adds
 * the same calendar filter to all of them according to Type, runs them in turn, and returns the
 * values as a JSON object through APIUtility.AjaxSuccess. A missing date or user instead ends in
 * APIUtility.AjaxFail with HTTP 405.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 常规采购统计
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        public void TransfersapplyStatistics(HttpContext context, SecureWorker user)
        {
            var request = context.Request;
            // Only "year", "month" and "day" add a date filter below. Any other value, including
            // the empty default, leaves the queries unfiltered by date, so the totals cover every
            // passed bill of the organization.
            string Type = request["Type"] ?? "";
            string Date = request["Date"] ?? "";
            // Removes every character except digits, '-', '/', ':', space and '.'. For example,
            // "ab12-3" becomes "12-3". The result is later placed inside a quoted SQL literal that
            // SQL Server must convert to a date.
            Date = Regex.Replace(Date, @"[^0-9\-/: .]", "");
            // Date is required even when Type adds no filter. A value made only of removed
            // characters also ends up here, because the filtering above leaves it empty.
            if (string.IsNullOrEmpty(Date))
            {
                APIUtility.AjaxFail("0", "日期不能为空值!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The worker is matched to an enabled sys_user row. Its OrganizeCode is the only scope
            // applied to the statistics.
            sys_user suser= new sys_userService().GetModel(ParamQuery.Instance().Select("*")
                    .AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            // A missing row and a row with an empty UserCode are both treated as an unknown user.
            if (suser != null&&!string.IsNullOrEmpty(suser.UserCode))
            {
                // The service only executes queries, and each query names its own tables in From.
                // Queries 1 and 2 filter on the bill's own Organize field and AuditState. Queries
                // 3 to 8 find the organization through sys_warehouseOrganizeMap on the bill's
                // warehouse column. In queries 4, 6 and 8 the left joins act like inner joins: the
                // WHERE conditions on B and C columns reject the null rows that an unmatched goods
                // line would produce. Odd-numbered queries sum header TotalMoney, and
                // even-numbered ones sum line Num.
                psi_transfersapplyService service = new psi_transfersapplyService();
                // 采购申请金额
                ParamQuery paramQueryt1 = ParamQuery.Instance()
                    .Select("Convert(decimal(18,2),isnull(sum(TotalMoney),0)) as ApplicationAmount").From("psi_Transfersapply")
                    .AndWhere("AuditState", "passed").AndWhere("Organize",suser.OrganizeCode);
                // 采购申请数量
                ParamQuery paramQueryt2 = ParamQuery.Instance()
                    .Select("isnull(sum(A.Num),0) as ApplicationNum").From($"psi_transfersapplyGoods A " +
                                                                           $" inner join psi_Transfersapply B on A.BillNo=B.BillNo ")
                    .AndWhere("B.AuditState", "passed").AndWhere("B.Organize", suser.OrganizeCode);
                // 采购入库金额
                ParamQuery paramQueryt3 = ParamQuery.Instance()
                    .Select("isnull(sum(B.TotalMoney),0) as WarehousingAmount").From("psi_transfer B " +
                                                                                  "inner join sys_warehouseOrganizeMap C on B.WarehouseCode=C.WarehouseCode")
                    .AndWhere("B.ApproveState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // 采购入库数量
                ParamQuery paramQueryt4 = ParamQuery.Instance()
                    .Select("isnull(sum(A.Num),0) as WarehousingNum").From("psi_transferGoods A " +
                                                                           "left join  psi_transfer B on A.BillNo=B.BillNo" +
                                                                           " left join sys_warehouseOrganizeMap C on B.WarehouseCode=C.WarehouseCode")
                    .AndWhere("B.ApproveState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // 领用出库金额
                ParamQuery paramQueryt5 = ParamQuery.Instance()
                    .Select("isnull(sum(B.TotalMoney),0) as PickupAmount").From("psi_pickup B " +
                                                                                "inner join sys_warehouseOrganizeMap C on B.ReceiveWarehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // 领用出库数量
                ParamQuery paramQueryt6 = ParamQuery.Instance()
                    .Select("isnull(sum(A.Num),0) as PickupNum").From("psi_pickupGoods A " +
                                                                      "left join  psi_pickup B on A.BillNo=B.BillNo" +
                                                                      " left join sys_warehouseOrganizeMap C on B.ReceiveWarehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // 退货出库金额
                ParamQuery paramQueryt7 = ParamQuery.Instance()
                    .Select("isnull(sum(B.TotalMoney),0) as PickupAmount").From("psi_recycling B " +
                                                                                "inner join sys_warehouseOrganizeMap C on B.Warehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // 退货出库数量
                ParamQuery paramQueryt8 = ParamQuery.Instance()
                    .Select("isnull(sum(A.Num),0) as PickupNum").From("psi_recyclingGoods A " +
                                                                      "left join  psi_recycling B on A.BillNo=B.BillNo" +
                                                                      " left join sys_warehouseOrganizeMap C on B.Warehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // datediff(yy, ...)=0 keeps bills in the same calendar year as Date. Only the year
                // part of Date matters, so a full day value also works.
                if (Type == "year")
                {
                    paramQueryt1.AndWhere("", $"datediff(yy,billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt4.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt5.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt6.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt7.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt8.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                }
                else if (Type == "month")
                {
                    // Month mode appends "-01", so Date is expected as year and month only. For
                    // example, "YYYY-MM" becomes "YYYY-MM-01", and datediff(m, ...)=0 keeps bills
                    // from that calendar month. A Date that already has a day part would not
                    // convert.
                    paramQueryt1.AndWhere("", $"datediff(m,billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt4.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt5.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt6.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt7.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt8.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                }
                else if (Type == "day")
                {
                    // datediff(d, ...)=0 compares calendar days, so any time of day on billdate
                    // still matches.
                    paramQueryt1.AndWhere("", $"datediff(d,billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt4.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt5.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt6.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt7.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt8.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                }
                // The queries run one at a time, each as a separate round trip. isnull turns the
                // sum over zero matching rows into 0, so a period with no bills yields 0 rather
                // than null. Only this first amount is cast to decimal(18,2) in SQL.
                decimal ApplicationAmount =service.GetField<decimal>(paramQueryt1);
                // Quantities are read as int, so the summed Num must fit that type.
                int ApplicationNum =service.GetField<int>(paramQueryt2);
                decimal WarehousingAmount =service.GetField<decimal>(paramQueryt3);
                int WarehousingNum =service.GetField<int>(paramQueryt4);
                decimal PickupAmount  = service.GetField<decimal>(paramQueryt5);
                int PickupNum =service.GetField<int>(paramQueryt6);
                decimal RecyclingAmount  = service.GetField<decimal>(paramQueryt7);
                int RecyclingNum =service.GetField<int>(paramQueryt8);
                // The dictionary keys become the property names of the JSON data sent back to the
                // client.
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("ApplicationAmount", ApplicationAmount);
                dictionary.Add("ApplicationNum", ApplicationNum);
                dictionary.Add("WarehousingAmount", WarehousingAmount);
                dictionary.Add("WarehousingNum", WarehousingNum);
                dictionary.Add("PickupAmount", PickupAmount);
                dictionary.Add("PickupNum", PickupNum);
                dictionary.Add("RecyclingAmount", RecyclingAmount);
                dictionary.Add("RecyclingNum", RecyclingNum);
                // Reached only with a valid date and a known user. All eight values are returned
                // together, and zero counts as a normal result.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dictionary), "操作成功", context);
            }
            else
            {
                // An unknown or disabled worker gets the same 405 status as a missing date, told
                // apart only by the message text.
                APIUtility.AjaxFail("0", "用户信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        /// <summary>
        /// 零售统计
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        public void RetailsalesStatistics(HttpContext context, SecureWorker user)
        {
            var request = context.Request;
            // The request parameters follow the same contract as the procurement statistics: Type
            // picks the period granularity, and anything else means no date filter.
            string Type = request["Type"] ?? "";
            string Date = request["Date"] ?? "";
            // The same character filter as above is applied to Date before it is built into SQL.
            Date = Regex.Replace(Date, @"[^0-9\-/: .]", "");
            if (string.IsNullOrEmpty(Date))
            {
                APIUtility.AjaxFail("0", "日期不能为空值!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The caller is resolved to an enabled sys_user. Its OrganizeCode scopes the retail,
            // warehousing and outbound totals.
            sys_user suser= new sys_userService().GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            if (suser != null&&!string.IsNullOrEmpty(suser.UserCode))
            {
                // The same service type as the procurement handler is used here only to execute
                // queries over the retail and warehousing tables.
                psi_transfersapplyService service = new psi_transfersapplyService();
                // The retail sales amount comes from passed psi_retailsales headers whose Organize
                // field is the user's organization.
                ParamQuery paramQueryt1 = ParamQuery.Instance()
                    .Select(" isnull(sum(TotalMoney),0) as RetailsalesAmount").From("psi_retailsales")
                    .AndWhere("AuditState", "passed").AndWhere("Organize",suser.OrganizeCode);
                // The left join behaves like an inner join, because the WHERE clause requires
                // matching header columns. Goods lines without a passed header of this
                // organization are not counted.
                ParamQuery paramQueryt2 = ParamQuery.Instance()
                    .Select("isnull(sum(A.Num),0) as RetailsalesNum").From($"psi_retailsalesGoods A left join  psi_retailsales B on A.BillNo=B.BillNo  ")
                    .AndWhere("B.AuditState", "passed").AndWhere("B.Organize",suser.OrganizeCode);
                // Warehousing bills reach the organization through their Warehouse column and the
                // warehouse-organization map. A warehouse mapped to the organization more than
                // once would have its bills counted once per mapping row.
                ParamQuery paramQueryt3 = ParamQuery.Instance()
                    .Select(" isnull(sum(TotalMoney),0) as WarehousingAmount").From("psi_warehousing B " +
                                                                                    "inner join sys_warehouseOrganizeMap C on B.Warehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                ParamQuery paramQueryt4 = ParamQuery.Instance()
                    .Select(" isnull(sum(A.Num),0) as WarehousingNum").From("psi_warehousingGoods A " +
                                                                            "left join  psi_warehousing B on A.BillNo=B.BillNo" +
                                                                            " inner join sys_warehouseOrganizeMap C on B.Warehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // The sales outbound amount is read from passed psi_salesOutbound headers in
                // warehouses mapped to the organization. Query 6 sums the quantities of the
                // matching psi_salesOutGoods lines.
                ParamQuery paramQueryt5 = ParamQuery.Instance()
                    .Select("isnull(sum(B.TotalMoney),0) as salesOutboundAmount").From("psi_salesOutbound B " +
                                                                                       "inner join sys_warehouseOrganizeMap C on B.Warehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                ParamQuery paramQueryt6 = ParamQuery.Instance()
                    .Select("isnull(sum(A.Num),0) as salesOutboundNum").From("psi_salesOutGoods A " +
                                                                             "left join  psi_salesOutbound B on A.BillNo=B.BillNo" +
                                                                             " left join sys_warehouseOrganizeMap C on B.Warehouse=C.WarehouseCode")
                    .AndWhere("B.AuditState", "passed").AndWhere("C.OrganizeCode", suser.OrganizeCode);
                // Warehousing queries 3 and 4 are filtered on ComeinDate, while the retail and
                // outbound queries use billdate. The same Date can therefore select rows by
                // different date columns.
                if (Type == "year")
                {
                    paramQueryt1.AndWhere("", $"datediff(yy,billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                    // Query 3 references ComeinDate unqualified, while query 4 qualifies it with
                    // B, because the goods table is also joined there.
                    paramQueryt3.AndWhere("", $"datediff(yy,ComeinDate,'{Date}')=0", Cp.SQL);
                    paramQueryt4.AndWhere("", $"datediff(yy,B.ComeinDate,'{Date}')=0", Cp.SQL);
                    paramQueryt5.AndWhere("", $"datediff(yy,billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt6.AndWhere("", $"datediff(yy,B.billdate,'{Date}')=0", Cp.SQL);
                }
                else if (Type == "month")
                {
                    // As in the procurement handler, month mode expects Date in year-month form
                    // and appends "-01" to make a full date.
                    paramQueryt1.AndWhere("", $"datediff(m,billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(m,ComeinDate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt4.AndWhere("", $"datediff(m,B.ComeinDate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt5.AndWhere("", $"datediff(m,billdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt6.AndWhere("", $"datediff(m,B.billdate,'{Date}-01')=0", Cp.SQL);
                }
                else if (Type == "day")
                {
                    paramQueryt1.AndWhere("", $"datediff(d,billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(d,ComeinDate,'{Date}')=0", Cp.SQL);
                    paramQueryt4.AndWhere("", $"datediff(d,B.ComeinDate,'{Date}')=0", Cp.SQL);
                    paramQueryt5.AndWhere("", $"datediff(d,billdate,'{Date}')=0", Cp.SQL);
                    paramQueryt6.AndWhere("", $"datediff(d,B.billdate,'{Date}')=0", Cp.SQL);
                }
                // The six values are fetched sequentially. Amounts are read as decimal and
                // quantities as int, and each defaults to 0 through isnull when no row matches.
                decimal RetailsalesAmount =service.GetField<decimal>(paramQueryt1);
                int  RetailsalesNum =service.GetField<int>(paramQueryt2);
                decimal WarehousingAmount =service.GetField<decimal>(paramQueryt3);
                int WarehousingNum =service.GetField<int>(paramQueryt4);
                decimal salesOutboundAmount  = service.GetField<decimal>(paramQueryt5);
                int salesOutboundNum =service.GetField<int>(paramQueryt6);
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("RetailsalesAmount", RetailsalesAmount);
                dictionary.Add("RetailsalesNum", RetailsalesNum);
                dictionary.Add("WarehousingAmount", WarehousingAmount);
                dictionary.Add("WarehousingNum", WarehousingNum);
                dictionary.Add("salesOutboundAmount", salesOutboundAmount);
                dictionary.Add("salesOutboundNum", salesOutboundNum);
                // The response carries both amounts and quantities for retail, warehousing and
                // sales outbound in a single JSON object.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dictionary), "操作成功", context);
            }
            else
            {
                // As in the other handlers, an unresolved user returns 405 with a user-information
                // message.
                APIUtility.AjaxFail("0", "用户信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        /// <summary>
        /// 佣金统计
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        public void CommissionStatistics(HttpContext context, SecureWorker user)
        {
            var request = context.Request;
            string Type = request["Type"] ?? "";
            string Date = request["Date"] ?? "";
            // Date gets the same character filter before it is used in the createdate comparisons.
            Date = Regex.Replace(Date, @"[^0-9\-/: .]", "");
            if (string.IsNullOrEmpty(Date))
            {
                APIUtility.AjaxFail("0", "日期不能为空值!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The commission totals are scoped by the OrganizeCode of the enabled user matched to
            // the worker code.
            sys_user suser= new sys_userService().GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            if (suser != null&&!string.IsNullOrEmpty(suser.UserCode))
            {
                // All three commission queries read the single sms_AgentCommission table, with no
                // join.
                psi_transfersapplyService service = new psi_transfersapplyService();
                // The three queries differ only in CommissionType: "02" is reported as
                // RetailAmount, "01" as PurchaseAmount and "03" as RecommendAmount. Only rows with
                // IsAudi "1" are summed, so rows with any other IsAudi value are left out.
                ParamQuery paramQueryt1 = ParamQuery.Instance()
                    .Select(" isnull(sum(CommissionFee),0) as RetailAmount").From("sms_AgentCommission")
                    .AndWhere("CommissionType", "02").AndWhere("IsAudi","1").AndWhere("OrganizeCode",suser.OrganizeCode);
                ParamQuery paramQueryt2 = ParamQuery.Instance()
                    .Select(" isnull(sum(CommissionFee),0) as PurchaseAmount").From("sms_AgentCommission")
                    .AndWhere("CommissionType", "01").AndWhere("IsAudi","1").AndWhere("OrganizeCode",suser.OrganizeCode);
                ParamQuery paramQueryt3 = ParamQuery.Instance()
                    .Select(" isnull(sum(CommissionFee),0) as RecommendAmount").From("sms_AgentCommission")
                    .AndWhere("CommissionType", "03").AndWhere("IsAudi","1").AndWhere("OrganizeCode",suser.OrganizeCode);
                // Commission rows are filtered on createdate. The same year, month or day rule as
                // the other handlers applies, including no filter for any other Type.
                if (Type == "year")
                {
                    paramQueryt1.AndWhere("", $"datediff(yy,createdate,'{Date}')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(yy,createdate,'{Date}')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(yy,createdate,'{Date}')=0", Cp.SQL);
                }
                else if (Type == "month")
                {
                    // Month mode again turns a year-month Date into the first day of that month
                    // before datediff compares months.
                    paramQueryt1.AndWhere("", $"datediff(m,createdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(m,createdate,'{Date}-01')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(m,createdate,'{Date}-01')=0", Cp.SQL);
                }
                else if (Type == "day")
                {
                    paramQueryt1.AndWhere("", $"datediff(d,createdate,'{Date}')=0", Cp.SQL);
                    paramQueryt2.AndWhere("", $"datediff(d,createdate,'{Date}')=0", Cp.SQL);
                    paramQueryt3.AndWhere("", $"datediff(d,createdate,'{Date}')=0", Cp.SQL);
                }
                // Every commission total is read as decimal. No rounding cast is applied in SQL,
                // unlike the first procurement amount.
                decimal RetailAmount =service.GetField<decimal>(paramQueryt1);
                decimal PurchaseAmount =service.GetField<decimal>(paramQueryt2);
                decimal RecommendAmount =service.GetField<decimal>(paramQueryt3);
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("RetailAmount", RetailAmount);
                dictionary.Add("PurchaseAmount", PurchaseAmount);
                dictionary.Add("RecommendAmount", RecommendAmount);
                // The JSON object holds exactly the three commission totals. Each is 0 when the
                // period has no audited rows of that type.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dictionary), "操作成功", context);
            }
            else
            {
                // This branch covers both a missing user row and a row with an empty UserCode.
                APIUtility.AjaxFail("0", "用户信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
    }
}
