using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// The items a technician fills in on a work order (table sms_WorkOrderInfo): per device (RowId)
    /// one row per item, TypeCode a sys_code code, with the content, picture and number entered.
    /// </summary>
    public class sms_WorkOrderInfoService : ServiceBase
    {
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
            if (!string.IsNullOrEmpty(remark))
                new gc_WorkOrderService().InsertWorkOrderLog(workOrderId, remark, task.Status, workerCode, "", "SubmitInfo");
            return "";
        }
    }
}
