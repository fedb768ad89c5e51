/*
 * Moves work orders into and out of a station's pool, dispatches them to a worker and reschedules
 * them. Every bulk method splits a comma-separated ID list and updates each order through its own
 * sms_WorkOrderService call. Orders are therefore handled one at a time, and the returned count
 * sums the rows each update changed. In the pool methods, the sms_WorkDispatch row is inserted or
 * deleted, and a history line written through Log, only after the order update itself changed a
 * row.
 */
using System;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Core.Core;

namespace Bralera.Models
{
    /// <summary>Dispatching work orders (table sms_WorkDispatch: the pool of orders offered to a station's workers).</summary>
    public class sms_WorkDispatchService : ServiceBase
    {
        /// <summary>
        /// Writes one line of an order's history through gc_WorkOrderService; callers pass an empty
        /// status for actions that leave the status as it is.
        /// </summary>
        private static void Log(string workOrderId, string remark, string status, string workerCode, string organize, string type)
        {
            new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, status, workerCode, organize, type);
        }

        /// <summary>Puts the station's waiting orders (608/787; workOrderIds comma-separated) into its pool; the orders put.</summary>
        public int AddToWorkOrderPool(SecureWorker user, string workOrderIds, string organizeCode)
        {
            var rows = 0;
            // A null list is read as empty, so the method returns 0; empty entries are dropped, so
            // "1,,2" yields two IDs.
            foreach (var id in (workOrderIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The status condition makes this update the gate: an order that is not waiting
                // (608 or 787), or is unknown, changes 0 rows and gets no pool row or history
                // line.
                var changed = new sms_WorkOrderService().Update(ParamUpdate.Instance().Column("IsInPool", 1).AndWhere("WorkOrderID", id)
                    .AndWhere("", "Status in ('608','787')", Cp.SQL));
                if (changed > 0)
                {
                    Insert(ParamInsert.Instance().Column("WorkOrderID", id).Column("OrganizeCode", organizeCode).Column("CreatePerson", user.WorkerCode).Column("CreateDate", DateTime.Now));
                    Log(id, "加入抢单池", "", user.WorkerCode, organizeCode, "Pool");
                }
                rows += changed;
            }
            return rows;
        }

        /// <summary>Takes the orders out of the pool again; the orders taken out.</summary>
        public int CancelToWorkOrderPool(SecureWorker user, string workOrderIds, string organizeCode)
        {
            var rows = 0;
            foreach (var id in (workOrderIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Requiring IsInPool=1 means an order taken out twice is counted and logged only
                // once; its pool rows are then deleted by WorkOrderID.
                var changed = new sms_WorkOrderService().Update(ParamUpdate.Instance().Column("IsInPool", 0).AndWhere("WorkOrderID", id).AndWhere("IsInPool", 1));
                if (changed > 0)
                {
                    Delete(ParamDelete.Instance().AndWhere("WorkOrderID", id));
                    Log(id, "移出抢单池", "", user.WorkerCode, organizeCode, "Pool");
                }
                rows += changed;
            }
            return rows;
        }

        /// <summary>Dispatches the orders (comma-separated) to the worker of the service point: worker, point, status 731; the orders changed.</summary>
        public int EditMuliteWorkOrder(string workerCode, string servicePoint, string workOrderIds)
        {
            var rows = 0;
            foreach (var id in (workOrderIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // No status condition: any order found gets the worker, service point, dispatch
                // status and date, and leaves the pool.
                var changed = new sms_WorkOrderService().Update(ParamUpdate.Instance().Column("WorkerID", workerCode).Column("ServicePoint", servicePoint)
                    .Column("Status", CommonString.SEND_SERVICE_STATUS).Column("DistributeDate", DateTime.Now).Column("IsInPool", 0).AndWhere("WorkOrderID", id));
                if (changed > 0)
                    Log(id, "派单给" + workerCode, CommonString.SEND_SERVICE_STATUS, workerCode, servicePoint, "Distribute");
                rows += changed;
            }
            return rows;
        }

        /// <summary>Changes the expected date and slot of the orders (comma-separated) with a remark in their history.</summary>
        public int UpdateWorkOrder(string workerCode, string expectDate, string expectTimeSlot, string remark, string workOrderIds)
        {
            var rows = 0;
            foreach (var id in (workOrderIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A blank date or slot keeps its old value, but UpdatePerson and UpdateDate are
                // always set, so every order found is counted.
                var update = ParamUpdate.Instance().Column("UpdatePerson", workerCode).Column("UpdateDate", DateTime.Now);
                if (!string.IsNullOrEmpty(expectDate))
                    update.Column("ExpectDate", expectDate);
                if (!string.IsNullOrEmpty(expectTimeSlot))
                    update.Column("ExpectTimeSlot", expectTimeSlot);
                rows += new sms_WorkOrderService().Update(update.AndWhere("WorkOrderID", id));
                // The remark is logged even when the ID matched no order.
                if (!string.IsNullOrEmpty(remark))
                    Log(id, remark, "", workerCode, "", "Dispatch");
            }
            return rows;
        }

        /// <summary>The worker and service point the order is dispatched to, with their names and phone.</summary>
        public object GetDispatchWorkerInfo(string workOrderId, string workerCode, string organizeCode)
        {
            // Left joins keep the order when its worker or service point has no match; the names
            // then come back null. workerCode and organizeCode do not narrow the query.
            return new sms_WorkOrderService().GetDynamic(ParamQuery.Instance()
                .Select("A.WorkOrderID,A.WorkerID,W.WorkerName,W.WorkerNo,A.ServicePoint,O.OrganizeName as ServicePointName")
                .From("sms_WorkOrder A left join sms_worker W on A.WorkerID=W.WorkerCode left join sys_organize O on A.ServicePoint=O.OrganizeCode")
                .AndWhere("A.WorkOrderID", workOrderId));
        }
    }
}
