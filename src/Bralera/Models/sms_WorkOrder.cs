using System.Linq;
using Bralera.Core;
using System;
using System.Collections.Generic;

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
        /// <summary>The technician's work orders counted by service type (key ServiceType); only those created from startDate / up to endDate when given.</summary>
        public Dictionary<string, int> GetWorkTypeCount(string workerCode, string startDate, string endDate)
        {
            var query = ParamQuery.Instance().Select("ServiceType,count(*) as Num").AndWhere("WorkerID", workerCode).GroupBy("ServiceType");
            if (!string.IsNullOrEmpty(startDate))
                query.AndWhere("CreateDate", startDate, Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(endDate))
                query.AndWhere("CreateDate", endDate, Cp.LessEqual);
            var counts = new Dictionary<string, int>();
            foreach (var row in GetDynamicList(query))
                counts[(string)row.ServiceType ?? ""] = System.Convert.ToInt32(row.Num);
            return counts;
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
