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
    }
}
