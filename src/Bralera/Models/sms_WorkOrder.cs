using System.Linq;
using Bralera.Core;
using System;
using System.Collections.Generic;
using Bralera.Data;
using Newtonsoft.Json.Linq;
using Bralera.Utils;
using Bralera.Core.Core;

namespace Bralera.Models
{
    /// <summary>A work order (table sms_WorkOrder); Status 613 = in service, 616 = finished.</summary>
    public class sms_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string Status { get; set; }
        public string RepairType { get; set; }
        public string ConsumerID { get; set; }
        public int ConsumerAddressId { get; set; }
        public string DeviceNo { get; set; }
        public string ServiceType { get; set; }
        public string ServiceCategory { get; set; }
        public string FactoryWO { get; set; }
        public string FactoryOrderType { get; set; }
        public string FactoryRework { get; set; }
        public string FactoryPayType { get; set; }
        public string PayTypeName { get; set; }
        public string InformationSources { get; set; }
        public string IsInContract { get; set; }
        public bool IsReminder { get; set; }
        public string Remark { get; set; }
        public string ConsumerType { get; set; }
        public string Assigner { get; set; }
        public string WorkOrderOldID { get; set; }
        public string ServicePolicy { get; set; }
        public string SaleType { get; set; }
        public string Seller { get; set; }
        public string ExpectDate { get; set; }
        public string ExpectTimeSlot { get; set; }
        public DateTime? UserAppointedDate { get; set; }
        public DateTime? BuyDate { get; set; }
        public string ReceivePoint { get; set; }
        public string Priority { get; set; }
        public int WorkOrderLimitedTime { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string ProductNo { get; set; }
        public string Feedback { get; set; }
        public string Source { get; set; }
        public string SourceChild { get; set; }
        public string SaleBelong { get; set; }
        public string FactoryID { get; set; }
        public string SaleOrderNum { get; set; }
        public string Sale_market { get; set; }
        public decimal GetUserFee { get; set; }
        public string FailurePhenomenon { get; set; }
        public string SaleWorkerCode { get; set; }
        public string ServicePoint { get; set; }
        public string WorkerID { get; set; }
        public string DispatchWorkerID { get; set; }
        public string PrepareWorkerID { get; set; }
        public string WorkerAppointDate { get; set; }
        public string WorkerTimeSlot { get; set; }
        public DateTime? AppointedTime { get; set; }
        public DateTime? DistributeDate { get; set; }
        public DateTime? WorkerConfirmTime { get; set; }
        public int? DistributionStatus { get; set; }
        public int? DistributionType { get; set; }
        public bool? IsReject { get; set; }
        public decimal? SteadCollectMoney { get; set; }
        public string PayType { get; set; }
        public int UsedTime { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string UpdatePerson { get; set; }
        public bool? IsPay { get; set; }
        public DateTime? PayDate { get; set; }
        public decimal? PayMoeny { get; set; }
        public string PayBillNo { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string WorkOrderID = "WorkOrderID";
            public const string WorkerID = "WorkerID";
            public const string ServiceType = "ServiceType";
            public const string Status = "Status";
            public const string DtStatus = "DtStatus";
            public const string FactoryOrderType = "FactoryOrderType";
            public const string FactoryWO = "FactoryWO";
            public const string IsPay = "IsPay";
            public const string PayBillNo = "PayBillNo";
            public const string PayDate = "PayDate";
            public const string PayMoeny = "PayMoeny";
            public const string PayOrderNum = "PayOrderNum";
            public const string WorkerAppointDate = "WorkerAppointDate";
        }
    }

    public class sms_WorkOrderService : ServiceBase<sms_WorkOrder>
    {

        /// <summary>
        /// Adds a line to a work order's history (table sms_serviceLog); the remark may be text built
        /// from a partner's JSON values.
        /// </summary>
        public int InsertWorkOrderLog(string workOrderId, object remark, string serviceStatus, string operaterCode, string organize, string operateType)
        {
            return new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, Convert.ToString(remark), serviceStatus, operaterCode, organize, operateType);
        }

        /// <summary>The statuses of a finished order: completed, audited, settled.</summary>
        public static readonly string[] FinishedStatuses = { "616", "617", "786", "790", "793", "959" };

        /// <summary>"1" when the status is one of a finished order, else "0".</summary>
        public string IsFinished(string status)
        {
            return FinishedStatuses.Contains(status) ? "1" : "0";
        }

        /// <summary>The number of work orders the query's conditions match.</summary>
        public int CountWorkerOrders(ParamQuery query)
        {
            return GetField<int>(query.Select("count(*)"));
        }
        /// <summary>A new work order number: WS, today as yymmdd and a 5-digit sequence.</summary>
        public string GetNewWorkorderIDs()
        {
            return StoreKeyWithType("WS", "yymmdd", 5, "sms_WorkOrder", "WorkOrderID");
        }

        /// <summary>
        /// Saves a work order pushed by a factory or ERP system: a row with every property set.
        /// The district (sys_addressCode id) of the service address is kept on the consumer's
        /// address (ConsumerAddressId), not on the order. Rows written.
        /// </summary>
        public int AddOrderByOLFactory(sms_WorkOrder order, string district)
        {
            using (var db = Db.Context())
                return db.Insert(TableName, order).AutoMap().Execute();
        }
        /// <summary>The technician's open orders (731, 613, 614) counted per status; bookTime as in the home screen.</summary>
        public Dictionary<string, int> GetWorkTypeCount(string workerCode, string keywords, string bookTime)
        {
            var query = Keywords(ParamQuery.Instance().From(CountFrom).AndWhere("A.WorkerID", workerCode).AndWhere("", "A.Status in ('613','614','731')", Cp.SQL), keywords);
            if (int.TryParse(bookTime, out var days) && days >= 0)
                query.AndWhere("A.WorkerAppointDate", DateTime.Today.AddDays(days), Cp.GreaterEqual).AndWhere("A.WorkerAppointDate", DateTime.Today.AddDays(days + 1), Cp.Less);
            return CountByStatus(query);
        }

        private static readonly string FinishedIn = "'" + string.Join("','", FinishedStatuses) + "'";

        /// <summary>A fee of a work order: what it is for, its name and amount.</summary>
        public class FeeItem
        {
            public string Type { get; set; }
            public string Name { get; set; }
            public decimal Money { get; set; }
        }

        private static void Log(string workOrderId, string remark, string status, string workerCode, string organize, string type)
        {
            new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, status, workerCode, organize, type);
        }

        /// <summary>Records a document exchanged with the Kingdee ERP (table sms_KingdeeLog).</summary>
        public void InsertKingdeeLog(string billNo, string url, string request, string response, dynamic data, string action, object code, string title, string message, bool success, string remark)
        {
            using (var db = Db.Context())
                db.Insert("sms_KingdeeLog").Column("BillNo", billNo).Column("Url", url).Column("Request", request).Column("Response", response)
                    .Column("Data", Convert.ToString(data)).Column("Action", action).Column("Code", Convert.ToString(code)).Column("Title", title)
                    .Column("Message", message).Column("Success", success).Column("Remark", remark).Column("CreateDate", DateTime.Now).Execute();
        }

        private Dictionary<string, int> CountByStatus(ParamQuery query)
        {
            var counts = new Dictionary<string, int>();
            foreach (var row in GetDynamicList(query.Select("A.Status,count(*) as Num").GroupBy("A.Status")))
                counts[Convert.ToString(row.Status)] = Convert.ToInt32(row.Num);
            return counts;
        }

        private static ParamQuery Keywords(ParamQuery query, string keywords)
        {
            if (string.IsNullOrEmpty(keywords))
                return query;
            return query.AndWhere("", "(B.Name like @k or B.Mobile like @k or B.Tel like @k or C.DetailAddress like @k or A.WorkOrderID like @k)",
                w => ((string)w.Value).Replace("@k", w.Param("%" + keywords + "%")));
        }

        private const string CountFrom = "sms_WorkOrder A left join sms_Consumer B on A.ConsumerID=B.ConsumerID left join sms_ConsumerAddress C on A.ConsumerAddressId=C.ID";

        /// <summary>The orders pre-dispatched to the technician (PrepareWorkerID) counted per status.</summary>
        public Dictionary<string, int> GetWorkTypeCountYuPai(string workerCode, string keywords)
        {
            return CountByStatus(Keywords(ParamQuery.Instance().From(CountFrom).AndWhere("A.PrepareWorkerID", workerCode).AndWhere("", "A.Status in ('608','787')", Cp.SQL), keywords));
        }

        /// <summary>The technician's finished orders counted per status: this month ("false") or the last two months; SearchTime (yyyy-MM) picks a month.</summary>
        public Dictionary<string, int> GetFinishWorkTypeCount(string workerCode, string keywords, string type, string isRespondents, string searchTime)
        {
            var query = Keywords(ParamQuery.Instance().From(CountFrom).AndWhere("A.WorkerID", workerCode).AndWhere("", "A.Status in (" + FinishedIn + ")", Cp.SQL), keywords);
            var from = DateTime.TryParse(searchTime, out var month) ? new DateTime(month.Year, month.Month, 1)
                : type == "false" ? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) : DateTime.Now.AddMonths(-2);
            query.AndWhere("A.FinishDate", from, Cp.GreaterEqual);
            if (searchTime != null && month != default(DateTime))
                query.AndWhere("A.FinishDate", from.AddMonths(1), Cp.Less);
            if (!string.IsNullOrEmpty(isRespondents))
                query.AndWhere("", isRespondents == "1" ? "A.RespondentsMobile is not null" : "A.RespondentsMobile is null", Cp.SQL);
            return CountByStatus(query);
        }

        /// <summary>The filters of the technician's order lists: the service types and statuses of his orders, with their texts.</summary>
        public object GetWorkOrderListCondition(string workerCode)
        {
            var types = GetDynamicList(ParamQuery.Instance().Select("distinct A.ServiceType as value,B.Text as text").From("sms_WorkOrder A join sys_code B on A.ServiceType=B.Code").AndWhere("A.WorkerID", workerCode));
            var statuses = GetDynamicList(ParamQuery.Instance().Select("distinct A.Status as value,B.Text as text").From("sms_WorkOrder A join sys_code B on A.Status=B.Code").AndWhere("A.WorkerID", workerCode));
            return new { ServiceType = types, Status = statuses };
        }

        /// <summary>The order with its customer, address, status/type texts, products, materials and history; null when unknown.</summary>
        public object GetWorkOrderDetail(string workOrderId, SecureWorker user)
        {
            dynamic order = GetDynamic(ParamQuery.Instance()
                .Select("A.*,B.Name,B.Mobile,B.Tel,B.Phone,B.SpareMobile,C.DetailAddress,C.ProvinceName,C.CityName,C.TownName,S.Text as StatusName,T.Text as ServiceTypeName,R.Text as RepairTypeName")
                .From(CountFrom + " left join sys_code S on A.Status=S.Code left join sys_code T on A.ServiceType=T.Code left join sys_code R on A.RepairType=R.Code")
                .AndWhere("A.WorkOrderID", workOrderId));
            if (order == null)
                return null;
            order.Products = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().AndWhere("BillNo", workOrderId).AndWhere("IsDeleted", 0));
            order.Materials = new sms_WorkOrderMaterialsService().GetDynamicList(ParamQuery.Instance().AndWhere("BillNo", workOrderId));
            order.Logs = new sms_serviceLogService().GetDynamicList(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderId).OrderBy("OperateDate desc"));
            return order;
        }

        /// <summary>The order's fees: its materials (by line) and the money the customer pays.</summary>
        public List<FeeItem> GetFeeItemList(string workOrderId)
        {
            var items = new sms_WorkOrderMaterialsService().GetModelList(ParamQuery.Instance().AndWhere("BillNo", workOrderId))
                .Select(m => new FeeItem { Type = "Material", Name = m.Name ?? m.GoodNo, Money = m.Money ?? (m.UnitPrice ?? 0) * m.Num }).ToList();
            var fee = GetField<decimal?>(ParamQuery.Instance().Select("GetUserFee").AndWhere("WorkOrderID", workOrderId));
            if (fee.HasValue)
                items.Add(new FeeItem { Type = "UserFee", Name = "用户付费", Money = fee.Value });
            return items;
        }

        /// <summary>The service packages the order's customer holds (table sms_consumerMaterial).</summary>
        public object GetConsumerPackage(string workOrderId, SecureWorker user)
        {
            var consumerId = GetField<string>(ParamQuery.Instance().Select("ConsumerID").AndWhere("WorkOrderID", workOrderId));
            return new sms_consumerMaterialService().GetDynamicList(ParamQuery.Instance().AndWhere("ConsumerID", consumerId ?? ""));
        }

        /// <summary>The products of the sales order of the order (its SaleOrderNum).</summary>
        public object GetSaleProductList(string workOrderId)
        {
            return GetDynamicList(ParamQuery.Instance().Select("G.*").From("sms_WorkOrder A join psi_salesOrderGoods G on G.BillNo=A.SaleOrderNum").AndWhere("A.WorkOrderID", workOrderId));
        }

        /// <summary>The brand of the order's product (its first product line); "" when none.</summary>
        public string GetBrandByWorkOrder(string workOrderId)
        {
            return new sms_WorkOrderProductsService().GetField<string>(ParamQuery.Instance().Select("Brand").AndWhere("BillNo", workOrderId).OrderBy("RowId")) ?? "";
        }

        /// <summary>The technician confirms the order: status, confirm time, repair type and a line of history; the rows changed.</summary>
        public int UpdateWorkOrderConfirmTime(string workOrderId, string remark, string status, string workerCode, string organize, string confirmTime, string repairType)
        {
            var rows = Update(ParamUpdate.Instance().Column("Status", status)
                .Column("WorkerConfirmTime", DateTime.TryParse(confirmTime, out var time) ? time : DateTime.Now)
                .AndWhere("WorkOrderID", workOrderId));
            if (rows > 0)
                Log(workOrderId, remark, status, workerCode, organize, "Confirm");
            return rows;
        }

        /// <summary>A worker takes (robs) an order of the pool: it becomes his, confirmed; 0 when someone else was first.</summary>
        public int RobWorkOrderConfirmTime(string workOrderId, string remark, string status, string workerCode, string organize, string confirmTime, string repairType)
        {
            var rows = Update(ParamUpdate.Instance().Column("Status", status).Column("WorkerID", workerCode).Column("DistributeDate", DateTime.Now)
                .Column("WorkerConfirmTime", DateTime.TryParse(confirmTime, out var time) ? time : DateTime.Now)
                .AndWhere("WorkOrderID", workOrderId).AndWhere("", "(WorkerID is null or WorkerID='' or WorkerID=@w)",
                    w => ((string)w.Value).Replace("@w", w.Param(workerCode))));
            if (rows > 0)
                Log(workOrderId, remark, status, workerCode, organize, "Rob");
            return rows;
        }

        /// <summary>The technician books the visit (date, slot): status, booking and a line of history; the rows changed.</summary>
        public int UpdateWorkOrderMicro(string workOrderId, string feedback, string remark, string status, string workerCode, string organize, string date, string timeSlot)
        {
            var rows = Update(ParamUpdate.Instance().Column("Status", status).Column("WorkerAppointDate", date).Column("WorkerTimeSlot", timeSlot)
                .Column("AppointedTime", DateTime.Now).AndWhere("WorkOrderID", workOrderId));
            if (rows > 0)
                Log(workOrderId, remark, status, workerCode, organize, "Appoint");
            return rows;
        }

        /// <summary>Tells the partner factory of the booking (recorded in the order's history for its sync); type 2 = a re-booking.</summary>
        public void PostAppointByFactory(sms_WorkOrder order, string appointTime, string remark, int type = 1)
        {
            if (order == null || string.IsNullOrEmpty(order.FactoryWO))
                return;
            Log(order.WorkOrderID, (type == 2 ? "改约:" : "预约:") + appointTime + " " + remark, order.Status, order.WorkerID, order.ServicePoint, "FactoryAppoint");
        }

        /// <summary>Marks the order for syncing its status to the factory system (DtStatus); the rows changed.</summary>
        public int SyncWorkOrderStauts(string workOrderId, string status)
        {
            return Update(ParamUpdate.Instance().Column("DtStatus", status).AndWhere("WorkOrderID", workOrderId).AndWhere("", "isnull(FactoryWO,'')<>''", Cp.SQL));
        }

        /// <summary>The technician's feedback (Feedback) on the order; the rows changed.</summary>
        public int UpdateWorkOrderFeedBack(string workOrderId, string remark)
        {
            return Update(ParamUpdate.Instance().Column("Feedback", remark).AndWhere("WorkOrderID", workOrderId));
        }

        /// <summary>Records a call the technician made to the customer (table sms_CallInfoList: UserField = the order); the rows written.</summary>
        public int RecordCallTel(string workOrderId, string tel, string workerCode)
        {
            return new sms_CallInfoListService().Insert(ParamInsert.Instance().Column("UserField", workOrderId).Column("Destination", tel)
                .Column("CallerID", workerCode).Column("StartTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Column("CallType", "App"));
        }

        /// <summary>The leader dispatches the order to a worker: worker, status 731, dispatch date, history; the rows changed.</summary>
        public int DistributeWorkerOrder(string workOrderId, string leaderCode, string workerCode, string wxNumber)
        {
            var rows = Update(ParamUpdate.Instance().Column("WorkerID", workerCode).Column("DispatchWorkerID", leaderCode).Column("Status", CommonString.SEND_SERVICE_STATUS)
                .Column("DistributeDate", DateTime.Now).AndWhere("WorkOrderID", workOrderId));
            if (rows > 0)
                Log(workOrderId, "派单给" + workerCode, CommonString.SEND_SERVICE_STATUS, leaderCode, "", "Distribute");
            return rows;
        }

        /// <summary>The technician asks to have the order dispatched again: -1 when it is not his open order, else the rows changed (status 787).</summary>
        public int ApplyReDispatch(string workOrderId, string workerCode, string organize, string remark)
        {
            var open = GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkOrderID", workOrderId).AndWhere("WorkerID", workerCode)
                .AndWhere("", "Status in ('613','731')", Cp.SQL));
            if (open == 0)
                return -1;
            var rows = Update(ParamUpdate.Instance().Column("Status", sms_AlarmTaskService.WaitDistributeAgain).Column("WorkerID", null).AndWhere("WorkOrderID", workOrderId));
            if (rows > 0)
                Log(workOrderId, "申请改派:" + remark, sms_AlarmTaskService.WaitDistributeAgain, workerCode, organize, "ReDispatch");
            return rows;
        }

        /// <summary>
        /// The technician completes the order: rate and signature of the customer, the fees
        /// (orderList JSON), package, points and coupon used; status 617 and a line of history.
        /// The coupon (cashCouponId: its ID, or its DealCode) is marked used (State 2).
        /// 0 when the order is not his open order.
        /// </summary>
        public int Complete(string workOrderId, string workerCode, string workerName, string userRate, string userSign, string orderList,
            string usePackage, string usedIntegral, string cashCouponMoney, string cashCouponId, object db = null)
        {
            var rows = Update(ParamUpdate.Instance().Column("Status", CommonString.COMPLETE_SERVICE_STATUS).Column("FinishDate", DateTime.Now).Column("UserRate", userRate)
                .Column("UserSign", userSign).Column("UserFeeJson", orderList).Column("InetgralNumber", usedIntegral)
                .Column("ConvertMoney", decimal.TryParse(cashCouponMoney, out var coupon) ? coupon : (decimal?)null).Column("UsePackage", usePackage)
                .AndWhere("WorkOrderID", workOrderId).AndWhere("WorkerID", workerCode).AndWhere("", "Status not in (" + FinishedIn + ")", Cp.SQL));
            if (rows > 0)
                Log(workOrderId, workerName + "完工", CommonString.COMPLETE_SERVICE_STATUS, workerCode, "", "Complete");
            if (rows > 0 && !string.IsNullOrEmpty(cashCouponId))
                new sms_ClientCashCouponListService().Update(ParamUpdate.Instance().Column("State", 2).AndWhere("State", "0")
                    .AndWhere(int.TryParse(cashCouponId, out _) ? "ID" : "DealCode", cashCouponId));
            return rows;
        }

        /// <summary>Starts the warranty of the order's devices: a year from today where none is set.</summary>
        public void UpWarrantyPeriodauto(string workOrderId)
        {
            using (var db = Db.Context())
                db.Sql("update sms_DeviceRecord set WarrantyDate=@1 where WarrantyDate is null and DeviceNo in (select DeviceNo from sms_WorkOrderProducts where BillNo=@0)",
                    workOrderId, DateTime.Today.AddYears(1)).Execute();
        }

        /// <summary>Copies the warranty end of the order's devices onto its product lines.</summary>
        public void DownWarrantyPeriodauto(string workOrderId)
        {
            using (var db = Db.Context())
                db.Sql("update sms_WorkOrderProducts set WarrantyDate=(select max(D.WarrantyDate) from sms_DeviceRecord D where D.DeviceNo=sms_WorkOrderProducts.DeviceNo) where BillNo=@0",
                    workOrderId).Execute();
        }

        /// <summary>The faults of the order's brand at a step of the fault tree (1 phenomenon, 2 reason, 3 handling) under upCode.</summary>
        public List<dynamic> BreakDownByFactory(string workOrderId, string faultStep, string upCode)
        {
            var brand = GetBrandByWorkOrder(workOrderId);
            var query = ParamQuery.Instance().Select("Code,Text,ParentCode").AndWhere("Brand", brand).AndWhere("IsEnable", 1).AndWhere("CodeTypeCode", faultStep);
            if (!string.IsNullOrEmpty(upCode))
                query.AndWhere("ParentCode", upCode);
            return new sys_faultReasonService().GetDynamicList(query.OrderBy("Code"));
        }

        /// <summary>The technician's completed orders waiting for settlement ({rows,total}), of a service type, by finish (or create) date this or last month.</summary>
        public object GetPendingSettlement(string workerCode, string serviceType, string dateSelect, string dateMonth, int pageSize, int pageNum)
        {
            return Settlement(ParamQuery.Instance().AndWhere("A.WorkerID", workerCode), serviceType, dateSelect, dateMonth, pageSize, pageNum);
        }

        /// <summary>As GetPendingSettlement, for every order of the leader's station.</summary>
        public object GeLeadertPendingSettlement(dynamic organizeCode, string serviceType, string dateSelect, string dateMonth, int pageSize, int pageNum)
        {
            return Settlement(ParamQuery.Instance().AndWhere("A.ServicePoint", (string)organizeCode), serviceType, dateSelect, dateMonth, pageSize, pageNum);
        }

        private object Settlement(ParamQuery query, string serviceType, string dateSelect, string dateMonth, int pageSize, int pageNum)
        {
            query.Select("A.WorkOrderID,A.ServiceType,T.Text as ServiceTypeName,A.FinishDate,A.CreateDate,A.GetUserFee,A.Status")
                .From("sms_WorkOrder A left join sys_code T on A.ServiceType=T.Code").AndWhere("A.Status", CommonString.COMPLETE_SERVICE_STATUS).OrderBy("A.FinishDate desc").Paging(pageNum, pageSize);
            if (!string.IsNullOrEmpty(serviceType))
                query.AndWhere("A.ServiceType", serviceType);
            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            if (dateMonth == "lastmonth")
                month = month.AddMonths(-1);
            var column = dateSelect == "createtime" ? "A.CreateDate" : "A.FinishDate";
            if (dateMonth == "thismonth" || dateMonth == "lastmonth")
                query.AndWhere(column, month, Cp.GreaterEqual).AndWhere(column, month.AddMonths(1), Cp.Less);
            return GetDynamicListWithPaging(query);
        }

        private List<dynamic> FinanceGroups(ParamQuery query, string serviceType, string dateSelect, string dateMonth)
        {
            query.Select("A.ServiceType,T.Text as ServiceTypeName,count(distinct A.WorkOrderID) as count,isnull(sum(E.TotalMoney),0) as money")
                .From("sms_WorkOrder A left join sys_code T on A.ServiceType=T.Code left join sms_WorkerSettlementStandard E on E.WorkOrderID=A.WorkOrderID")
                .AndWhere("A.Status", "790").GroupBy("A.ServiceType,T.Text");
            if (!string.IsNullOrEmpty(serviceType))
                query.AndWhere("A.ServiceType", serviceType);
            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            if (dateMonth == "lastmonth")
                month = month.AddMonths(-1);
            var column = dateSelect == "finishtime" ? "A.FinishDate" : "A.FinanceDate";
            if (dateMonth == "thismonth" || dateMonth == "lastmonth")
                query.AndWhere(column, month, Cp.GreaterEqual).AndWhere(column, month.AddMonths(1), Cp.Less);
            return GetDynamicList(query);
        }

        /// <summary>The technician's settled orders per service type: count and money.</summary>
        public List<dynamic> GetFinanceGroupList(string serviceType, string dateSelect, string dateMonth, string workerCode)
        {
            return FinanceGroups(ParamQuery.Instance().AndWhere("E.WorkerID", workerCode), serviceType, dateSelect, dateMonth);
        }

        /// <summary>The station's settled orders per service type (by E.ParentOrganize): count and money.</summary>
        public List<dynamic> GetFinanceLeaderGroupList(string serviceType, string dateSelect, string dateMonth, dynamic organizeCode)
        {
            return FinanceGroups(ParamQuery.Instance().AndWhere("E.ParentOrganize", (string)organizeCode), serviceType, dateSelect, dateMonth);
        }

        /// <summary>
        /// Saves the order a worker creates or edits (workOrderJson: the sms_WorkOrder fields);
        /// a new one gets a new number, status 608 and the worker's organization. The order number.
        /// </summary>
        public string AddWorkOrder(string workOrderId, string repairOrder, string workOrderJson, bool isEdit, string workerCode, string workerName, string organizeCode)
        {
            var fields = JObject.Parse(string.IsNullOrEmpty(workOrderJson) ? "{}" : workOrderJson);
            var columns = typeof(sms_WorkOrder).GetProperties().Select(p => p.Name).ToList();
            if (isEdit && !string.IsNullOrEmpty(workOrderId))
            {
                var update = ParamUpdate.Instance().Column("UpdateDate", DateTime.Now).Column("UpdatePerson", workerCode);
                foreach (var f in fields.Properties().Where(f => columns.Contains(f.Name) && f.Name != "WorkOrderID"))
                    update.Column(f.Name, (string)f.Value);
                Update(update.AndWhere("WorkOrderID", workOrderId));
                return workOrderId;
            }
            workOrderId = GetNewWorkorderIDs();
            var insert = ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("Status", WorkOrder_Enums.Status.ApplyForServiceSuccess).Column("ReceivePoint", organizeCode)
                .Column("ServicePoint", organizeCode).Column("CreatePerson", workerCode).Column("CreateDate", DateTime.Now).Column("InformationSources", repairOrder);
            foreach (var f in fields.Properties().Where(f => columns.Contains(f.Name) && !new[] { "WorkOrderID", "Status", "ReceivePoint", "ServicePoint", "CreatePerson", "CreateDate", "InformationSources" }.Contains(f.Name)))
                insert.Column(f.Name, (string)f.Value);
            Insert(insert);
            Log(workOrderId, workerName + "创建工单", WorkOrder_Enums.Status.ApplyForServiceSuccess, workerCode, organizeCode, "Create");
            return workOrderId;
        }

        private static ParamInsert InsertOf(object model)
        {
            var insert = ParamInsert.Instance();
            foreach (var prop in model.GetType().GetProperties())
            {
                var value = prop.GetValue(model);
                if (value != null)
                    insert.Column(prop.Name, value);
            }
            return insert;
        }

        /// <summary>The installed device's record for an install order (on db's unit of work); the rows written.</summary>
        public int CreateDeviceRecordInstall(IDbContext db, string workOrderId, string serialNum, string materialCode, string remark, string workerCode)
        {
            var consumer = db.Sql("select ConsumerID,ConsumerAddressId from sms_WorkOrder where WorkOrderID=@0", workOrderId).QuerySingle();
            if (consumer == null)
                return 0;
            return db.Sql("insert into sms_DeviceRecord (DeviceNo,ConsumerID,ConsumerAddressId,ProductCode,SerialNum,InstallDate,WorkerID,DeviceStatus) values (@0,@1,@2,@3,@4,@5,@6,0)",
                "DR" + DateTime.Now.ToString("yyMMddHHmmssfff"), (string)consumer.ConsumerID, consumer.ConsumerAddressId, materialCode, serialNum, DateTime.Now, workerCode).Execute();
        }

        /// <summary>Dispatches a newly made order to its station (status 608, the service point), on db's unit of work; the rows changed.</summary>
        public int OperateWorkOrderAPI(IDbContext db, string workOrderId, string servicePoint, string workerCode)
        {
            var rows = db.Sql("update sms_WorkOrder set ServicePoint=@1,Status=@2,UpdatePerson=@3,UpdateDate=@4 where WorkOrderID=@0", workOrderId, servicePoint, WorkOrder_Enums.Status.ApplyForServiceSuccess, workerCode, DateTime.Now).Execute();
            if (rows > 0)
                db.Sql("insert into sms_serviceLog (WorkOrderID,Remark,ServiceStatus,OperaterCode,OperateOrgnaize,OperateType,OperateDate) values (@0,@1,@2,@3,@4,@5,@6)",
                    workOrderId, "工单派至" + servicePoint, WorkOrder_Enums.Status.ApplyForServiceSuccess, workerCode, servicePoint, "Create", DateTime.Now).Execute();
            return rows;
        }

        /// <summary>
        /// The latest order of the device with this serial number; when there is none, a new
        /// order of serviceType for the device's customer is made (status 608, the worker's
        /// organization). null when no device has the number.
        /// </summary>
        public sms_WorkOrder GetWorkOrderDetailBySerialNumAndAddWorkOrder(string serialNum, string serviceType, SecureWorker user)
        {
            var device = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().AndWhere("SerialNum", serialNum));
            if (device == null)
                return null;
            var order = GetModel(ParamQuery.Instance().AndWhere("DeviceNo", device.DeviceNo).AndWhere("ServiceType", serviceType)
                .AndWhere("", "Status not in (" + FinishedIn + ")", Cp.SQL).OrderBy("CreateDate desc"));
            if (order != null)
                return order;
            order = new sms_WorkOrder
            {
                WorkOrderID = GetNewWorkorderIDs(), ConsumerID = device.ConsumerID, ConsumerAddressId = device.ConsumerAddressId ?? 0, DeviceNo = device.DeviceNo,
                ServiceType = serviceType, Status = WorkOrder_Enums.Status.ApplyForServiceSuccess, ServicePoint = user.OrganizeCode, ReceivePoint = user.OrganizeCode,
                CreateDate = DateTime.Now, CreatePerson = user.WorkerCode, Remark = "扫码报修"
            };
            Insert(InsertOf(order));
            return order;
        }
        /// <summary>Whether the device has a work order of this service type still open (neither finished nor withdrawn).</summary>
        public bool CheckWorkOrderRrepeat(string serviceType, string deviceNo)
        {
            var closed = string.Join(",", FinishedStatuses.Concat(new[] { ((int)WorkOrder_StatusEnum.repair).ToString() }).Select(c => "'" + c + "'"));
            return GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("DeviceNo", deviceNo).AndWhere("ServiceType", serviceType)
                .AndWhere("Status", closed, w => "(" + w.Column + " is null or " + w.Column + " not in (" + w.Value + "))")) > 0;
        }

        /// <summary>
        /// What the consumer pays for the work order: the total (GetUserFee), the items of it
        /// (Fees, from UserFeeJson) and whether he confirmed them; null for an unknown order.
        /// </summary>
        public object GetUserFeeClear(string workOrderId)
        {
            var order = GetDynamic(ParamQuery.Instance().Select("WorkOrderID,GetUserFee,UserFeeJson,HasConfirmFee").AndWhere("WorkOrderID", workOrderId));
            if (order == null)
                return null;
            string json = order.UserFeeJson;
            return new
            {
                order.WorkOrderID,
                GetUserFee = order.GetUserFee ?? 0m,
                order.HasConfirmFee,
                Fees = string.IsNullOrEmpty(json) ? new List<UserFeeObject>() : Utils.JsonHelper.ToObject<List<UserFeeObject>>(json)
            };
        }

        /// <summary>The statuses a work order can have (sys_code WorkOrderStatus, enabled), in their order.</summary>
        public List<dynamic> GetWorkOrderStatus()
        {
            return new sys_codeService().GetDynamicList(ParamQuery.Instance().Select("Code,Text")
                .AndWhere("CodeType", "WorkOrderStatus").AndWhere("IsEnable", 1).OrderBy("Seq,Code"));
        }

        private static ParamQuery Settled(string servicePoint, string serviceType, string startDate, string endDate, string select)
        {
            var query = ParamQuery.Instance().Select(select)
                .From("sms_WorkOrder A left join sys_code C on A.ServiceType=C.Code left join sms_ServicePointWorkOrderSettlement E on E.WorkOrderID=A.WorkOrderID "
                    + "left join sms_WorkReview wr on A.WorkOrderID=wr.WorkOrderID")
                .AndWhere("A.Status", "790").AndWhere("A.ServicePoint", servicePoint ?? "");
            if (!string.IsNullOrEmpty(serviceType))
                query.AndWhere("A.ServiceType", serviceType);
            if (string.IsNullOrEmpty(startDate) && string.IsNullOrEmpty(endDate))
                query.AndWhere("", "datediff(MONTH,wr.FinanceDate,GETDATE())=0", Cp.SQL);
            if (!string.IsNullOrEmpty(startDate))
                query.AndWhere("wr.FinanceDate", startDate, Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(endDate))
                query.AndWhere("wr.FinanceDate", Convert.ToDateTime(endDate).AddDays(1), Cp.LessEqual);
            return query;
        }

        /// <summary>The service point's finished (790) work orders settled in the period (this month when no dates), per service type: count and money.</summary>
        public List<FinanceGroup> GetAgentFinanceGroupList(string serviceType, string startDate, string endDate, string servicePoint)
        {
            return GetDynamicList(Settled(servicePoint, serviceType, startDate, endDate,
                    "A.ServiceType,C.Text as ServiceTypeName,count(distinct A.WorkOrderID) as count,isnull(sum(E.TotalMoney),0) as money")
                .GroupBy("A.ServiceType,C.Text"))
                .Select(r => new FinanceGroup { ServiceType = r.ServiceType, ServiceTypeName = r.ServiceTypeName, count = Convert.ToInt32((object)r.count), money = Convert.ToDecimal((object)r.money) })
                .ToList();
        }

        /// <summary>A page of the service point's finished (790) work orders not settled yet (no finance date), in the period when given.</summary>
        public dynamic GetAgentPendingSettlement(string servicePoint, string serviceType, string startDate, string endDate, int pageSize, int pageNum)
        {
            var query = ParamQuery.Instance()
                .Select("A.WorkOrderID,A.ServiceType,C.Text as ServiceTypeName,A.FinishDate,D.Name,D.Mobile,H.DetailAddress")
                .From("sms_WorkOrder A left join sys_code C on A.ServiceType=C.Code left join sms_Consumer D on A.ConsumerID=D.ConsumerID "
                    + "left join sms_ConsumerAddress H on A.ConsumerAddressID=H.ID left join sms_WorkReview wr on A.WorkOrderID=wr.WorkOrderID")
                .AndWhere("A.Status", "790").AndWhere("A.ServicePoint", servicePoint ?? "").AndWhere("wr.FinanceDate", null, Cp.Equal);
            if (!string.IsNullOrEmpty(serviceType))
                query.AndWhere("A.ServiceType", serviceType);
            if (!string.IsNullOrEmpty(startDate))
                query.AndWhere("A.FinishDate", startDate, Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(endDate))
                query.AndWhere("A.FinishDate", Convert.ToDateTime(endDate).AddDays(1), Cp.Less);
            return GetDynamicListWithPaging(query.OrderBy("A.FinishDate desc").Paging(pageNum, pageSize));
        }
    }
}
