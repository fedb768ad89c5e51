using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Changes of a work order's fields, each kept as a row (table sms_WorkOrderField: field, old and new value).</summary>
    public class sms_WorkOrderFieldService : ServiceBase
    {
        private bool Change(SecureWorker user, string workOrderId, string field, string oldValue, string newValue, sms_WorkOrder order, bool clearInfo)
        {
            var update = ParamUpdate.Instance().Column(field, newValue).Column("UpdatePerson", user.WorkerCode).Column("UpdateDate", DateTime.Now);
            if (!string.IsNullOrEmpty(order?.FailurePhenomenon))
                update.Column("FailurePhenomenon", order.FailurePhenomenon);
            if (new sms_WorkOrderService().Update(update.AndWhere("WorkOrderID", workOrderId)) == 0)
                return false;
            if (clearInfo)
                new sms_WorkOrderInfoService().Delete(ParamDelete.Instance().AndWhere("WorkOrderID", workOrderId));
            Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("FieldName", field).Column("OldValue", oldValue)
                .Column("NewValue", newValue).Column("CreatePerson", user.WorkerCode).Column("CreateDate", DateTime.Now));
            new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, field + ":" + oldValue + "→" + newValue, order?.Status, user.WorkerCode, user.OrganizeCode, "FieldChange");
            return true;
        }

        /// <summary>Changes the order's repair type; clearInfo: the items to fill in for the old type go.</summary>
        public bool RepairTypeChange(SecureWorker user, string workOrderId, string oldType, string newType, bool clearInfo, sms_WorkOrder order)
        {
            return Change(user, workOrderId, "RepairType", oldType, newType, order, clearInfo);
        }

        /// <summary>As RepairTypeChange; changeInfo: the items to fill in go with the old type.</summary>
        public bool RepairTypeChangeAndWorkOrderInfo(SecureWorker user, string workOrderId, string oldType, string newType, bool changeInfo, sms_WorkOrder order)
        {
            return Change(user, workOrderId, "RepairType", oldType, newType, order, changeInfo);
        }

        /// <summary>Changes the order's service type (maintenance switch: the items to fill in go).</summary>
        public bool ServiceTypeChange(SecureWorker user, string workOrderId, string oldType, string newType, bool maintenanceSwitch, sms_WorkOrder order)
        {
            return Change(user, workOrderId, "ServiceType", oldType, newType, order, maintenanceSwitch);
        }
    }
}
