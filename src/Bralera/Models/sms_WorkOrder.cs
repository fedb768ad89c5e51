using System;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>An after-sales work order (table sms_WorkOrder).</summary>
    public class sms_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string ConsumerID { get; set; }
        public int? ConsumerAddressId { get; set; }
        public string DeviceNo { get; set; }
        public string ProductNo { get; set; }
        public string Status { get; set; }
        public string ServiceType { get; set; }
        public string RepairType { get; set; }
        public string ServiceCategory { get; set; }
        public string FailurePhenomenon { get; set; }
        public string Feedback { get; set; }
        public string Remark { get; set; }
        public string InformationSources { get; set; }
        public string IsInContract { get; set; }
        public string SaleOrderNum { get; set; }
        public string SaleType { get; set; }
        public string SaleWorkerCode { get; set; }
        public string Seller { get; set; }
        public string ServicePoint { get; set; }
        public string ReceivePoint { get; set; }
        public string Priority { get; set; }
        public string WorkerID { get; set; }
        public string DispatchWorkerID { get; set; }
        public string PrepareWorkerID { get; set; }
        public string FactoryID { get; set; }
        public string FactoryWO { get; set; }
        public string FactoryOrderType { get; set; }
        public string ExpectDate { get; set; }
        public string ExpectTimeSlot { get; set; }
        public string WorkerAppointDate { get; set; }
        public string WorkerTimeSlot { get; set; }
        public DateTime? AppointedTime { get; set; }
        public DateTime? BuyDate { get; set; }
        public DateTime? DistributeDate { get; set; }
        public DateTime? WorkerConfirmTime { get; set; }
        public int? DistributionStatus { get; set; }
        public int? DistributionType { get; set; }
        public bool? IsReject { get; set; }
        public decimal? GetUserFee { get; set; }
        public decimal? SteadCollectMoney { get; set; }
        public string PayType { get; set; }
        public int? WorkOrderLimitedTime { get; set; }
        public int? UsedTime { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatePerson { get; set; }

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

    /// <summary>After-sales work orders (table sms_WorkOrder); WorkerID is the technician, Status a sys_code code.</summary>
    public class sms_WorkOrderService : ServiceBase<sms_WorkOrder>
    {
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
    }
}
