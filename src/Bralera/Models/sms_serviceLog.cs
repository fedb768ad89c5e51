using System;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Core.Core;

namespace Bralera.Models
{
    /// <summary>The history of every work order (table sms_serviceLog).</summary>
    public class sms_serviceLogService : ServiceBase
    {
        /// <summary>One page of the technician's history lines (keyword on the order or remark, between the dates).</summary>
        public List<dynamic> GetServiceLog(string workerCode, string keyword, DateTime? startDate, DateTime? endDate, int pageSize, int pageNum)
        {
            var query = ParamQuery.Instance().AndWhere("OperaterCode", workerCode).OrderBy("OperateDate desc").Paging(pageNum, pageSize);
            if (!string.IsNullOrEmpty(keyword))
                query.AndWhere("", "(WorkOrderID like @k or Remark like @k)", w => ((string)w.Value).Replace("@k", w.Param("%" + keyword + "%")));
            if (startDate.HasValue)
                query.AndWhere("OperateDate", startDate.Value, Cp.GreaterEqual);
            if (endDate.HasValue)
                query.AndWhere("OperateDate", endDate.Value.Date.AddDays(1), Cp.Less);
            return GetDynamicList(query);
        }

        /// <summary>Takes a suspended (614) order up again: back to booked (613) with a history line; the rows changed.</summary>
        public int RecoveryPendingApply(sms_WorkOrder order, SecureWorker user)
        {
            var rows = new sms_WorkOrderService().Update(ParamUpdate.Instance().Column("Status", CommonString.RECEIVING_SERVICE_STATUS).AndWhere("WorkOrderID", order.WorkOrderID).AndWhere("Status", ((int)Status.OrderHanging).ToString()));
            if (rows > 0)
                new gc_WorkOrderService().InsertWorkOrderLog(order.WorkOrderID, user.WorkerName + "恢复挂起工单", CommonString.RECEIVING_SERVICE_STATUS, user.WorkerCode, user.OrganizeCode, "Recovery");
            return rows;
        }

        /// <summary>The history of the work order, newest first, with the text of each status.</summary>
        public List<object> GetWorkOrderService(string workOrderId)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.ID,A.WorkOrderID,A.Remark,A.ServiceStatus,B.Text as ServiceStatusName,A.OperaterCode,A.OperateOrgnaize,A.OperateType,A.OperateDate")
                .From("sms_serviceLog A left join sys_code B on A.ServiceStatus=B.Code")
                .AndWhere("A.WorkOrderID", workOrderId)
                .OrderBy("A.OperateDate desc,A.ID desc"));
        }
    }
}
