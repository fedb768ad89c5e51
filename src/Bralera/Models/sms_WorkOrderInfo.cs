using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Utils;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>What technicians record on a work order when they finish it (table sms_WorkOrderInfo).</summary>
    public class sms_WorkOrderInfoService : ServiceBase
    {
        /// <summary>The items recorded on the order, in the order given.</summary>
        public List<dynamic> GetWorkOrderInfo(string workOrderId)
        {
            return GetDynamicList(ParamQuery.Instance().Select("InfoName,InfoValue,WorkerCode,CreateDate").AndWhere("WorkOrderID", workOrderId).OrderBy("ID"));
        }

        /// <summary>
        /// The technician doing a project order submits it done: msg {"item": value, …, "Members":
        /// [worker codes]}. The items are kept (in place of an earlier submission), the members
        /// join his team, and the order waits for the supervisor's audit (GCApproval) with the
        /// remark and, when given, the address. "" when done, else why not.
        /// </summary>
        public string SubGCWorkInfoMsgMicro(string workOrderId, string workerCode, object msg, string remark, string address)
        {
            if (!(msg is JObject items))
                return "提交信息格式错误！";
            var service = new gc_WorkOrderService();
            var order = service.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderId).AndWhere("Deleted", 0));
            if (order == null)
                return "工单不存在！";
            if (order.WorkerCode != workerCode)
                return "该工单不是您的工单！";
            if (gc_WorkOrderService.FinishedStatus.Contains(order.Status))
                return "该工单已提交！";
            var status = ((int)SystemCodes.WorkOrderStatus.GCApproval).ToString();
            using (var db = Db.Context().UseTransaction(true))
            {
                foreach (var code in (items["Members"] as JArray ?? new JArray()).Select(m => (string)m))
                {
                    if (db.Sql("select count(*) from gc_WorkOrderWorkerMembers where WorkOrderID=@0 and WorkerCode=@1", workOrderId, code).QuerySingle<int>() > 0)
                        continue;
                    var worker = new sms_workerService().GetWorkerModel(code);
                    if (worker == null)
                        return "施工人员不存在：" + code;
                    new gc_WorkOrderWorkerMembersService().AddMember(db, workOrderId, code, worker.WorkerName, false);
                }
                db.Sql("delete from sms_WorkOrderInfo where WorkOrderID=@0", workOrderId).Execute();
                foreach (var item in items.Properties().Where(p => p.Name != "Members"))
                    db.Sql("insert into sms_WorkOrderInfo (WorkOrderID,InfoName,InfoValue,WorkerCode,CreateDate) values (@0,@1,@2,@3,@4)",
                        workOrderId, item.Name, item.Value.ToString(), workerCode, DateTime.Now).Execute();
                db.Sql("update gc_WorkOrder set Status=@0,StatusName=@1,Remark=@2,Address=@3,FinishDate=@4,UpdatePerson=@5,UpdateDate=@6 where WorkOrderID=@7",
                    status, "待审核", remark, string.IsNullOrEmpty(address) ? order.Address : address, DateTime.Now, workerCode, DateTime.Now, workOrderId).Execute();
                db.Commit();
            }
            service.InsertWorkOrderLog(workOrderId, "师傅提交工单" + (string.IsNullOrEmpty(remark) ? "" : ":" + remark), status, workerCode, order.ServicePoint, "");
            return "";
        }
    }
}
