using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Utils;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>An item a technician fills in on a work order (table sms_WorkOrderInfo).</summary>
    public class sms_WorkOrderInfo
    {
        public int ID { get; set; }
        public string WorkOrderID { get; set; }
        public string RowId { get; set; }
        public string TypeCode { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Pic { get; set; }
        public int? Num { get; set; }
        public int? MaxNum { get; set; }
        public string SerialNum { get; set; }
    }

    /// <summary>
    /// The items a technician fills in on a work order (table sms_WorkOrderInfo): per device (RowId)
    /// one row per item, TypeCode a sys_code code, with the content, picture and number entered.
    /// </summary>
    public class sms_WorkOrderInfoService : ServiceBase<sms_WorkOrderInfo>
    {
        public static sms_WorkOrderInfoService GetInstance()
        {
            return new sms_WorkOrderInfoService();
        }

        /// <summary>The order's items as filled in: {ID, TypeCode, Title, Content, Pic, Num}.</summary>
        public List<dynamic> GetWorkOrderInfoContent(string workOrderId, string rowId)
        {
            var query = ParamQuery.Instance().Select("ID,RowId,TypeCode,Title,Content,Pic,Num,MaxNum").AndWhere("WorkOrderID", workOrderId).OrderBy("ID");
            if (!string.IsNullOrEmpty(rowId))
                query.AndWhere("RowId", rowId);
            return GetDynamicList(query);
        }

        /// <summary>
        /// The technician submits the items of a work order: msg is an array of {ID, Content, Pic,
        /// Num}, each an item of this order; the remark goes to the order's history. All or
        /// nothing. "" when saved, else why not. (getRealFee, type: how the fees are read; the
        /// items carry none.)
        /// </summary>
        public string SubWorkInfoMsgMicro(string workOrderId, string workerCode, object msg, string remark, string getRealFee, int type)
        {
            var order = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderId));
            if (order == null)
                return "工单信息异常";
            if (sms_WorkOrderService.FinishedStatuses.Contains(order.Status))
                return "工单已完工，请勿重复提交";
            var error = SaveItems(workOrderId, workerCode, msg);
            if (error.Length > 0)
                return error;
            if (!string.IsNullOrEmpty(remark))
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, order.Status, workerCode, "", "SubmitInfo");
            return "";
        }

        /// <summary>As SubWorkInfoMsgMicro.</summary>
        public string SubWorkInfoMsgMicroTest(string workOrderId, string workerCode, object msg, string remark, string getRealFee)
        {
            return SubWorkInfoMsgMicro(workOrderId, workerCode, msg, remark, getRealFee, 0);
        }

        /// <summary>Each material the technician means to use with the stock he holds (sms_WorkerStock) and whether it is enough.</summary>
        public List<object> CheckWorkerMaterialStock(string workerCode, List<OrderListVM> orders)
        {
            var result = new List<object>();
            foreach (var line in (orders ?? new List<OrderListVM>()).Where(o => o.list != null).SelectMany(o => o.list))
            {
                var stock = GetField<int?>(ParamQuery.Instance().Select("sum(Num)").From("sms_WorkerStock").AndWhere("WorkerCode", workerCode).AndWhere("MaterialCode", line.MaterialCode)) ?? 0;
                result.Add(new { line.MaterialCode, line.FactoryCode, line.Num, Stock = stock, Enough = stock >= line.Num });
            }
            return result;
        }

        /// <summary>The order's items grouped by device: [{RowId, Items: [{ID, TypeCode, TypeName, Title, Content, Pic, Num, MaxNum}]}].</summary>
        public List<object> GetWorkOrderInfo(string workOrderId)
        {
            var items = GetDynamicList(ParamQuery.Instance()
                .Select("A.ID,A.RowId,A.TypeCode,B.Text as TypeName,A.Title,A.Content,A.Pic,A.Num,A.MaxNum")
                .From("sms_WorkOrderInfo A left join sys_code B on A.TypeCode=B.Code")
                .AndWhere("A.WorkOrderID", workOrderId)
                .OrderBy("A.ID"));
            return items.GroupBy(i => (string)i.RowId).Select(g => (object)new { RowId = g.Key, Items = g.ToList() }).ToList();
        }

        /// <summary>Saves the submitted items (array of {ID, Content, Pic, Num}, each an item of the order), all or nothing; "" or why not.</summary>
        private static string SaveItems(string workOrderId, string workerCode, object msg)
        {
            var items = msg as JArray;
            if (items == null || items.Count == 0)
                return "工单信息不可为空";
            using (var db = Db.Context().UseTransaction(true))
            {
                foreach (var item in items)
                {
                    var id = item is JObject obj && int.TryParse((string)obj["ID"], out var value) ? value : 0;
                    var rows = db.Sql("update sms_WorkOrderInfo set Content=@0,Pic=@1,Num=@2,UpdatePerson=@3,UpdateDate=@4 where ID=@5 and WorkOrderID=@6",
                        (string)item["Content"], (string)item["Pic"], (int?)item["Num"], workerCode, DateTime.Now, id, workOrderId).Execute();
                    if (rows == 0)
                    {
                        db.Rollback();
                        return "工单信息有误，请刷新后重试";
                    }
                }
                db.Commit();
            }
            return "";
        }

        /// <summary>
        /// The technician submits the items of an alarm order: msg is an array of {ID, Content, Pic,
        /// Num}, each an item of this order; the remark goes to the order's history. All or nothing.
        /// "" when saved, else why not.
        /// </summary>
        public string SubWorkInfoMsgMicro_Task(string workOrderId, string workerCode, object msg, string remark)
        {
            var task = new sms_AlarmTaskService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderId));
            if (task == null)
                return "工单信息异常";
            if (sms_WorkOrderService.FinishedStatuses.Contains(task.Status))
                return "工单已完工，请勿重复提交";
            var error = SaveItems(workOrderId, workerCode, msg);
            if (error.Length > 0)
                return error;
            if (!string.IsNullOrEmpty(remark))
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, task.Status, workerCode, "", "SubmitInfo");
            return "";
        }

        /// <summary>
        /// The technician doing a project order submits it done: msg {"item": value, …, "Members":
        /// [worker codes]}. The items are kept (TypeCode the item, Content its value; in place of an earlier submission), the members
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
                    db.Sql("insert into sms_WorkOrderInfo (WorkOrderID,TypeCode,Content,UpdatePerson,UpdateDate) values (@0,@1,@2,@3,@4)",
                        workOrderId, item.Name, item.Value.ToString(), workerCode, DateTime.Now).Execute();
                db.Sql("update gc_WorkOrder set Status=@0,StatusName=@1,Remark=@2,Address=@3,FinishDate=@4,UpdatePerson=@5,UpdateDate=@6 where WorkOrderID=@7",
                    status, "待审核", remark, string.IsNullOrEmpty(address) ? order.Address : address, DateTime.Now, workerCode, DateTime.Now, workOrderId).Execute();
                db.Commit();
            }
            service.InsertWorkOrderLog(workOrderId, "师傅提交工单" + (string.IsNullOrEmpty(remark) ? "" : ":" + remark), status, workerCode, order.ServicePoint, "");
            return "";
        }
        /// <summary>Keeps the consumer's signature picture (url) on the work order (item "usersign", in place of an earlier one); the rows written.</summary>
        public int UpdateSignWorkerInfo(string url, string workOrderId)
        {
            var rows = Update(ParamUpdate.Instance().Column("Pic", url).Column("UpdateDate", DateTime.Now)
                .AndWhere("WorkOrderID", workOrderId).AndWhere("TypeCode", "usersign"));
            return rows > 0 ? rows : Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("TypeCode", "usersign")
                .Column("Title", "用户签名").Column("Pic", url).Column("UpdateDate", DateTime.Now));
        }
    }
}
