using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>gc_WorkOrder</summary>
    public class gc_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string DeviceNo { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>Project (engineering) work orders (table gc_WorkOrder).</summary>
    public class gc_WorkOrderService : ServiceBase<gc_WorkOrder>
    {
        /// <summary>The open order of the device with this serial number, made when there is none (see sms_WorkOrderService); without a WorkOrderID, Remark says why.</summary>
        public gc_WorkOrder GetWorkOrderDetailBySerialNumAndAddWorkOrder(string serialNum, string serviceType, SecureWorker user)
        {
            var order = new sms_WorkOrderService().GetWorkOrderDetailBySerialNumAndAddWorkOrder(serialNum, serviceType, user);
            return order == null ? new gc_WorkOrder { Remark = "不存在此序列码，该设备未被纳入系统内！" }
                : new gc_WorkOrder { WorkOrderID = order.WorkOrderID, DeviceNo = order.DeviceNo, Remark = order.Remark };
        }

        /// <summary>Adds a line to a work order's history (table sms_serviceLog).</summary>
        public int InsertWorkOrderLog(string workOrderId, string remark, string serviceStatus, string operaterCode, string organize, string operateType)
        {
            return new sms_serviceLogService().Insert(ParamInsert.Instance()
                .Column("WorkOrderID", workOrderId)
                .Column("Remark", remark)
                .Column("ServiceStatus", serviceStatus)
                .Column("OperaterCode", operaterCode)
                .Column("OperateOrgnaize", organize)
                .Column("OperateType", operateType)
                .Column("OperateDate", DateTime.Now));
        }
    }
}
