/*
 * Builds paged work-order lists for technicians, service points, station leaders and clerks, plus
 * one count. Each public list method starts a ParamQuery with its owner filter (technician,
 * service point, organize-code prefix, or the leader's point via a sub-query). It may then narrow
 * the query by service type, status set, booking day or finish dates, and hands it to Page. Page
 * adds the shared columns, sys_code names, paging, ordering, JSON conditions and keyword matching.
 * GetWorkCompleteListLanLat post-processes Page's rows to add a distance to each.
 */
using System;
using Bralera.Core;
using Bralera.Utils;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Bralera.Core.Core;

namespace Bralera.Models
{
    /// <summary>A work order with its consumer and address (view view_WorkOrder over sms_WorkOrder).</summary>
    public class view_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// Technician lists filter on this column with the worker code passed in.
        /// </summary>
        public string WorkerID { get; set; }
        public string Status { get; set; }
        public string ServiceType { get; set; }
        public string RepairType { get; set; }
        public string ReceivePoint { get; set; }
        /// <summary>
        /// Service-point lists match this column exactly, and clerk and search lists match it with
        /// StartWith against an organize code.
        /// </summary>
        public string ServicePoint { get; set; }
        public string IsInContract { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        public string Zone { get; set; }
        public string DetailAddress { get; set; }
        public DateTime? AppointmentDate { get; set; }
        public DateTime? DistributeDate { get; set; }
        public string Tel { get; set; }
        public string Phone { get; set; }
        public string UsedBrand { get; set; }
        public string UsedModel { get; set; }
        public string UsedType { get; set; }
        public string PendingType { get; set; }
        public string ExpectTimeSlot { get; set; }
        public DateTime? WorkerConfirmTime { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            /// <summary>
            /// Column-name constants for use in query conditions instead of string literals.
            /// </summary>
            public const string WorkOrderID = "WorkOrderID";
        }
    }

    /// <summary>
    /// Every list method here returns Page's dynamic result, so callers read .rows and .total
    /// instead of view_WorkOrder objects.
    /// </summary>
    public class view_WorkOrderService : ServiceBase<view_WorkOrder>
    {
        /// <summary>
        /// The organize's orders it handed out to service points of other areas (transferred,
        /// foreign pick-up) that no point has taken yet.
        /// </summary>
        public int GetForeignDistributeOrderCount(string workerCode, string organizeCode)
        {
            // Queries the view with no From or joins and returns only the count. DistributionType
            // 0 together with the foreign distribution status selects orders that no point has
            // taken yet.
            return GetField<int>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("ReceivePoint", organizeCode)
                .AndWhere("Status", WorkOrder_Enums.Status.ApplyForServiceSuccess)
                .AndWhere("IsDistribution_CSM", "1")
                .AndWhere("DistributionType", 0)
                .AndWhere("DistributionStatus", WorkOrder_Enums.AllotOrderMethp.ForeignOrder));
        }
        /// <summary>
        /// Each order gets three display names, for status, service type and repair type, all
        /// looked up in sys_code.
        /// </summary>
        private const string Fields = "A.*,S.Text as StatusName,T.Text as ServiceTypeName,R.Text as RepairTypeName";
        /// <summary>
        /// Left joins keep an order even when its code has no sys_code row; the name column is then
        /// null.
        /// </summary>
        private const string From = "view_WorkOrder A left join sys_code S on A.Status=S.Code left join sys_code T on A.ServiceType=T.Code "
            + "left join sys_code R on A.RepairType=R.Code";
        /// <summary>
        /// Built once when the type is initialised, as a quoted list for SQL "in (...)". For
        /// example, statuses X and Y become 'X','Y'.
        /// </summary>
        private static readonly string Finished = "'" + string.Join("','", sms_WorkOrderService.FinishedStatuses) + "'";

        /// <summary>
        /// One page ({rows, total}) of the orders the query's conditions match, ordered by orderBy;
        /// condition (a JSON object) adds "column = value" for each of its non-empty fields and
        /// keywords matches the customer's name, phones, address or the order number.
        /// </summary>
        private dynamic Page(ParamQuery query, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords = null)
        {
            // Page supplies the select, from and paging itself, so callers only add where
            // conditions.
            query.Select(Fields).From(From).Paging(pageNum, pageSize);
            // A blank orderBy adds no ordering clause.
            if (!string.IsNullOrWhiteSpace(orderBy))
                query.OrderBy(orderBy);
            // A condition that is not a JObject adds nothing. Only identifier-like property names
            // are kept, because the name is concatenated into the column "A.<name>". Empty values
            // are skipped, so {"City":""} does not filter.
            if (condition is JObject fields)
                foreach (var field in fields.Properties())
                    if (Regex.IsMatch(field.Name, "^[A-Za-z_][A-Za-z0-9_]*$") && !string.IsNullOrEmpty((string)field.Value))
                        query.AndWhere("A." + field.Name, (string)field.Value);
            if (!string.IsNullOrWhiteSpace(keywords))
            {
                // Trims the keywords and wraps them for a contains match, so "  138 " becomes
                // "%138%".
                var key = "%" + keywords.Trim() + "%";
                // The raw SQL uses @0 once per column; the callback swaps every @0 for one
                // parameter made from key, so all six likes share the same value.
                query.AndWhere("", "(A.Name like @0 or A.Mobile like @0 or A.Tel like @0 or A.Phone like @0 or A.DetailAddress like @0 or A.WorkOrderID like @0)", w => ((string)w.Value).Replace("@0", w.Param(key)));
            }
            // Returns one page of rows together with the total across all pages.
            return GetDynamicListWithPaging(query);
        }

        /// <summary>
        /// Starts a fresh query with one equality condition; every public method builds its own, so
        /// no state is shared between calls.
        /// </summary>
        private static ParamQuery Q(string column, string value)
        {
            return ParamQuery.Instance().AndWhere(column, value);
        }

        private static ParamQuery ByServiceType(ParamQuery query, string serviceType)
        {
            // An empty or null serviceType leaves the query unchanged, giving all service types.
            return string.IsNullOrEmpty(serviceType) ? query : query.AndWhere("A.ServiceType", serviceType);
        }

        /// <summary>The technician's booked orders (613).</summary>
        public dynamic GetWorkAppiontList(string workerCode, int pageNum, int pageSize, string orderBy, dynamic condition)
        {
            // The booked-status filter is fixed, and no keywords are passed.
            return Page(Q("A.WorkerID", workerCode).AndWhere("A.Status", CommonString.RECEIVING_SERVICE_STATUS), pageNum, pageSize, orderBy, condition);
        }

        /// <summary>The technician's open orders (confirmed 731, booked 613, suspended 614); booktime "-1" only 731, a number of days: booked that day from today.</summary>
        public dynamic GetWorkCompleteList(string workerCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords, string bookTime)
        {
            // The status set is literal SQL added with Cp.SQL instead of a parameter.
            var query = ByServiceType(Q("A.WorkerID", workerCode), serviceType).AndWhere("", "A.Status in ('613','614','731')", Cp.SQL);
            // BookTime runs before Page, so its status or date conditions add to the status set
            // above.
            return Page(BookTime(query, bookTime), pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>
        /// Narrows open orders by bookTime and returns the same query for chaining.
        /// </summary>
        private static ParamQuery BookTime(ParamQuery query, string bookTime)
        {
            // "-1" returns straight away with an extra status equality, so no date filter is
            // added.
            if (bookTime == "-1")
                return query.AndWhere("A.Status", CommonString.SEND_SERVICE_STATUS);
            // A whole number of days picks one calendar day: "2" keeps WorkerAppointDate from
            // midnight two days ahead up to the next midnight. Null, empty or non-numeric input
            // adds nothing.
            if (int.TryParse(bookTime, out var days))
                query.AndWhere("A.WorkerAppointDate", DateTime.Today.AddDays(days), Cp.GreaterEqual).AndWhere("A.WorkerAppointDate", DateTime.Today.AddDays(days + 1), Cp.Less);
            return query;
        }

        /// <summary>As GetWorkCompleteList, for every order of the service point (organize code).</summary>
        public dynamic GetWorkCompleteByOrganizeCode(string organizeCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords, string bookTime)
        {
            // Same filters as GetWorkCompleteList, but keyed on the service point, not the
            // technician.
            var query = ByServiceType(Q("A.ServicePoint", organizeCode), serviceType).AndWhere("", "A.Status in ('613','614','731')", Cp.SQL);
            return Page(BookTime(query, bookTime), pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>Orders pre-dispatched to the technician (PrepareWorkerID), not yet taken.</summary>
        public dynamic GetWorkCompleteListYuPai(string workerCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords)
        {
            // Filters on PrepareWorkerID, not WorkerID, so orders already taken by the technician
            // fall out.
            var query = ByServiceType(Q("A.PrepareWorkerID", workerCode), serviceType).AndWhere("", "A.Status in ('608','787')", Cp.SQL);
            return Page(query, pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>As GetWorkCompleteList (all open orders), each with its distance in metres from lat/lng (Distance, nearest first when no order is asked).</summary>
        public dynamic GetWorkCompleteListLanLat(string workerCode, string serviceType, int pageSize, int pageNum, string orderBy, dynamic condition, string keywords, string lat, string lng)
        {
            // Unlike the other methods, pageSize comes before pageNum here. Passing null as
            // bookTime means BookTime adds no condition, so every open status is listed.
            dynamic page = GetWorkCompleteList(workerCode, serviceType, pageNum, pageSize, orderBy, condition, keywords, null);
            // A lat or lng that fails to parse stays 0, and distances are then measured from that
            // point.
            double.TryParse(lat, out var la);
            double.TryParse(lng, out var ln);
            // Rows are treated as dictionaries so that a Distance key can be added in place on the
            // page being returned.
            foreach (var row in (List<dynamic>)page.rows)
            {
                var r = (IDictionary<string, object>)row;
                // A row whose Lat or Lng is missing or not numeric gets a null Distance. Other
                // rows get the value rounded to a whole number.
                r["Distance"] = double.TryParse(Convert.ToString(r.ContainsKey("Lat") ? r["Lat"] : null), out var rla) && double.TryParse(Convert.ToString(r.ContainsKey("Lng") ? r["Lng"] : null), out var rln)
                    ? Math.Round(Bralera.Utils.ApiUtils.GetDistance(la, ln, rla, rln)) : (double?)null;
            }
            return page;
        }

        /// <summary>Orders of the service point that wait for dispatch to outside (foreign) workers (608).</summary>
        public dynamic GetWorkForeign(string workerCode, string organizeCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords)
        {
            // workerCode is not used in this query.
            var query = ByServiceType(Q("A.ServicePoint", organizeCode), serviceType).AndWhere("A.Status", WorkOrder_Enums.Status.ApplyForServiceSuccess);
            return Page(query, pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>As GetWorkForeign: what the station offers its outside workers to take.</summary>
        public dynamic GetForeignDistributeOrder(string workerCode, string organizeCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords)
        {
            // Returns exactly GetWorkForeign's page for the same arguments.
            return GetWorkForeign(workerCode, organizeCode, serviceType, pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>The technician's finished orders.</summary>
        public dynamic GetWorkOrderHistory(string workerCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords, string startDate, string endDate)
        {
            // The finished-status list comes from Finished, and Dates adds the optional
            // finish-date range.
            return Page(Dates(ByServiceType(Q("A.WorkerID", workerCode), serviceType).AndWhere("", "A.Status in (" + Finished + ")", Cp.SQL), startDate, endDate), pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>
        /// Limits FinishDate to a range; each end applies only when it parses as a date.
        /// </summary>
        private static ParamQuery Dates(ParamQuery query, string startDate, string endDate)
        {
            if (DateTime.TryParse(startDate, out var start))
                query.AndWhere("A.FinishDate", start, Cp.GreaterEqual);
            // The upper bound is midnight after endDate, so the whole end day counts even if
            // endDate carries a time of day.
            if (DateTime.TryParse(endDate, out var end))
                query.AndWhere("A.FinishDate", end.Date.AddDays(1), Cp.Less);
            return query;
        }

        /// <summary>The service point's finished orders.</summary>
        public dynamic GetWorkOrderHistoryByOrganizeCode(string organizeCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords, string startDate, string endDate)
        {
            // Same as GetWorkOrderHistory, keyed on the service point.
            return Page(Dates(ByServiceType(Q("A.ServicePoint", organizeCode), serviceType).AndWhere("", "A.Status in (" + Finished + ")", Cp.SQL), startDate, endDate), pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>The technician's open orders past their time limit (WorkOrderLimitedTime hours after dispatch).</summary>
        public dynamic GetWorkOverTimeList(string workerCode, int pageNum, int pageSize, string orderBy, dynamic condition)
        {
            // The limit is WorkOrderLimitedTime hours after DistributeDate. A value of 0 or null
            // falls back to 48, so a 24 gives 24 hours and a 0 gives 48.
            var query = Q("A.WorkerID", workerCode).AndWhere("", "A.Status in ('613','614','731')", Cp.SQL)
                .AndWhere("", "dateadd(hour,isnull(nullif(A.WorkOrderLimitedTime,0),48),A.DistributeDate)<getdate()", Cp.SQL);
            return Page(query, pageNum, pageSize, orderBy, condition);
        }

        /// <summary>The orders the station leader (his service point) has to dispatch (608).</summary>
        public dynamic GetWorkderDistributeList(string workerCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition)
        {
            // Leader supplies the service-point filter, so no organize code is passed in.
            return Page(ByServiceType(Leader(workerCode), serviceType).AndWhere("A.Status", WorkOrder_Enums.Status.ApplyForServiceSuccess), pageNum, pageSize, orderBy, condition);
        }

        /// <summary>The orders the station leader has to dispatch again (787).</summary>
        public dynamic GetWorkderAgainDistributeList(string workerCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition)
        {
            return Page(ByServiceType(Leader(workerCode), serviceType).AndWhere("A.Status", sms_AlarmTaskService.WaitDistributeAgain), pageNum, pageSize, orderBy, condition);
        }

        /// <summary>
        /// Resolves the leader's service point inside SQL from sms_worker.OrganizeName for his
        /// worker code.
        /// </summary>
        private static ParamQuery Leader(string workerCode)
        {
            // max() makes the sub-query return one value. When no worker row matches it is null,
            // and the equality then matches no orders.
            return ParamQuery.Instance().AndWhere("", "A.ServicePoint=(select max(W.OrganizeName) from sms_worker W where W.WorkerCode=@0)", w => ((string)w.Value).Replace("@0", w.Param(workerCode)));
        }

        /// <summary>The orders a clerk (of the organization) has to dispatch (608), keywords as in Page.</summary>
        public dynamic GetClerkDistributeOrder(string workerCode, string organizeCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords)
        {
            // StartWith lets a clerk's organize code cover every service point whose code begins
            // with it.
            var query = ByServiceType(ParamQuery.Instance().AndWhere("A.ServicePoint", organizeCode, Cp.StartWith), serviceType).AndWhere("A.Status", WorkOrder_Enums.Status.ApplyForServiceSuccess);
            return Page(query, pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>The orders a clerk has to dispatch again (787).</summary>
        public dynamic GetClerkDistributeOrderAgain(string workerCode, string organizeCode, string serviceType, int pageNum, int pageSize, string orderBy, dynamic condition, string keywords)
        {
            // Same prefix match as GetClerkDistributeOrder, for the dispatch-again status.
            var query = ByServiceType(ParamQuery.Instance().AndWhere("A.ServicePoint", organizeCode, Cp.StartWith), serviceType).AndWhere("A.Status", sms_AlarmTaskService.WaitDistributeAgain);
            return Page(query, pageNum, pageSize, orderBy, condition, keywords);
        }

        /// <summary>The technician's suspended orders (614) with their pending reason.</summary>
        public dynamic GetPendingApplyList(string workerCode, int pageNum, int pageSize, dynamic condition)
        {
            // Converts the Status enum value to its number as a string to match the column, and
            // always orders newest order number first.
            return Page(Q("A.WorkerID", workerCode).AndWhere("A.Status", ((int)Status.OrderHanging).ToString()), pageNum, pageSize, "A.WorkOrderID desc", condition);
        }

        /// <summary>The technician's orders of the customer whose phone (mobile) matches, in any status.</summary>
        public dynamic SearchWorkOrderList(string workerCode, string mobile, int pageNum, int pageSize, string orderBy, dynamic condition)
        {
            // The mobile number goes in as keywords, so it also matches name, address, landline
            // and order number, and partial numbers match.
            return Page(Q("A.WorkerID", workerCode), pageNum, pageSize, orderBy, condition, mobile);
        }

        /// <summary>The orders of the service point (organize) whose customer matches mobile.</summary>
        public dynamic ServiceSearchWorkOrderList(string workerCode, string mobile, int pageNum, int pageSize, string orderBy, dynamic condition, string organize)
        {
            // workerCode is not used; the organize code alone, as a prefix, picks the orders.
            return Page(ParamQuery.Instance().AndWhere("A.ServicePoint", organize, Cp.StartWith), pageNum, pageSize, orderBy, condition, mobile);
        }
    }
}
