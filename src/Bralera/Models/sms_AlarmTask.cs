using System;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Core.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A work order raised by an IoT device alarm (table sms_AlarmTask, keys "AT…"). It moves like a
    /// work order: 608 waiting for dispatch, 787 waiting for dispatch again, 731 dispatched and
    /// confirmed, 613 booked, 617 completed by the technician (616, 786, 790, 793, 959 later stages).
    /// </summary>
    public class sms_AlarmTask
    {
        public string WorkOrderID { get; set; }
        public string Status { get; set; }
    }

    public class sms_AlarmTaskService : ServiceBase<sms_AlarmTask>
    {
        /// <summary>The leader dispatches the alarm order to a worker: worker, status 731, history; the rows changed.</summary>
        public int DistributeWorkerOrder(string workOrderId, string leaderCode, string workerCode, string wxNumber)
        {
            var rows = Update(ParamUpdate.Instance().Column("WorkerID", workerCode).Column("DispatchWorkerID", leaderCode).Column("Status", CommonString.SEND_SERVICE_STATUS)
                .Column("DistributeDate", DateTime.Now).AndWhere("WorkOrderID", workOrderId));
            if (rows > 0)
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, "派单给" + workerCode, CommonString.SEND_SERVICE_STATUS, leaderCode, "", "Distribute");
            return rows;
        }

        public const string WaitDistribution = "608";
        public const string WaitDistributeAgain = "787";
        public const string Completed = "617";
        private const string Open = "'613','731','787'";
        private static readonly string Finished = "'" + string.Join("','", sms_WorkOrderService.FinishedStatuses) + "'";

        private const string ListFields = "A.WorkOrderID,A.Status,S.Text as StatusName,A.AlarmType,A.AlarmContent,A.DeviceNo,A.AppointedTime,"
            + "A.WorkerAppointDate,A.WorkerTimeSlot,A.FinishDate,A.CreateDate,B.Name,B.Mobile,C.DetailAddress";
        private const string ListFrom = "sms_AlarmTask A left join sms_Consumer B on A.ConsumerID=B.ConsumerID "
            + "left join sms_ConsumerAddress C on A.ConsumerAddressID=C.ID left join sys_code S on A.Status=S.Code";

        private List<dynamic> Page(ParamQuery query, int pageNum, int pageSize, string orderBy)
        {
            return GetDynamicList(query.Select(ListFields).From(ListFrom).OrderBy(orderBy).Paging(pageNum, pageSize));
        }

        /// <summary>The technician's open alarm orders (dispatched, booked or waiting again), one page in the order given.</summary>
        public List<dynamic> GetWorkAppiontList(string workerCode, int pageNum, int pageSize, string orderBy)
        {
            return Page(ParamQuery.Instance().AndWhere("A.WorkerID", workerCode).AndWhere("A.Status", "A.Status in (" + Open + ")", Cp.SQL), pageNum, pageSize, orderBy);
        }

        /// <summary>The alarm orders of the technician's service point that wait for dispatch.</summary>
        public List<dynamic> GetDistributeOrder(string workerCode, int pageNum, int pageSize, string orderBy)
        {
            var organize = new sms_workerService().GetWorkerModel(workerCode)?.OrganizeName;
            return Page(ParamQuery.Instance().AndWhere("A.Status", WaitDistribution)
                .AndWhere("A.ReceivePoint", organize ?? "", w => "(A.ReceivePoint=" + w.Param() + " or A.ServicePoint=" + w.Param() + ")"),
                pageNum, pageSize, orderBy);
        }

        /// <summary>The alarm orders this technician dispatched that wait to be dispatched again.</summary>
        public List<dynamic> GetDistributeOrderAgain(string workerCode, int pageNum, int pageSize, string orderBy)
        {
            return Page(ParamQuery.Instance().AndWhere("A.DispatchWorkerID", workerCode).AndWhere("A.Status", WaitDistributeAgain), pageNum, pageSize, orderBy);
        }

        /// <summary>The technician's completed alarm orders.</summary>
        public List<dynamic> GetCompleteWorkAppiontList(string workerCode, int pageNum, int pageSize, string orderBy)
        {
            return Page(ParamQuery.Instance().AndWhere("A.WorkerID", workerCode).AndWhere("A.Status", "A.Status in (" + Finished + ")", Cp.SQL), pageNum, pageSize, orderBy);
        }

        /// <summary>The alarm order with its consumer (name, numbers) and address; null when unknown.</summary>
        public dynamic GetDetail(string workOrderId)
        {
            return GetDynamic(ParamQuery.Instance()
                .Select("A.*,B.Name,B.Mobile,B.Tel,B.Phone,B.SpareMobile,C.DetailAddress")
                .From("sms_AlarmTask A left join sms_Consumer B on A.ConsumerID=B.ConsumerID left join sms_ConsumerAddress C on A.ConsumerAddressID=C.ID")
                .AndWhere("A.WorkOrderID", workOrderId));
        }

        /// <summary>The technician confirms the order: its status and confirm time, and a line of its history. The rows changed.</summary>
        public int UpdateWorkOrderConfirmTime(string workOrderId, string remark, string status, string workerCode, string organize, string confirmTime)
        {
            var rows = Update(ParamUpdate.Instance().Column("Status", status)
                .Column("WorkerConfirmTime", DateTime.TryParse(confirmTime, out var time) ? time : DateTime.Now)
                .AndWhere("WorkOrderID", workOrderId));
            if (rows > 0)
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, status, workerCode, organize, "Confirm");
            return rows;
        }

        /// <summary>The technician books the visit (date and time slot): the status, the booking and a line of its history. The rows changed.</summary>
        public int UpdateWorkOrderMicro(string workOrderId, string remark, string status, string workerCode, string organize, string date, string timeSlot)
        {
            var rows = Update(ParamUpdate.Instance().Column("Status", status).Column("WorkerAppointDate", date)
                .Column("WorkerTimeSlot", timeSlot).Column("AppointedTime", DateTime.Now)
                .AndWhere("WorkOrderID", workOrderId));
            if (rows > 0)
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, status, workerCode, organize, "Appoint");
            return rows;
        }

        /// <summary>Completes the order (unless it is already finished) and logs it; the rows changed.</summary>
        public int Complete(string workOrderId, string workerName, string organize)
        {
            var rows = Update(ParamUpdate.Instance().Column("Status", Completed).Column("FinishDate", DateTime.Now).Column("FinishPerson", workerName)
                .AndWhere("WorkOrderID", workOrderId).AndWhere("Status", "Status not in (" + Finished + ")", Cp.SQL));
            if (rows > 0)
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, workerName + "完工", Completed, workerName, organize, "Complete");
            return rows;
        }
    }
}
