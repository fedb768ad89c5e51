using System.Collections.Generic;
using System;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// A pre-deposit plan sold on a work order (table sms_WorkOrderMoneyStorage), with the amounts
    /// of the plan when it was attached.
    /// </summary>
    public class sms_WorkOrderMoneyStorage
    {
        public int ID { get; set; }
        public string WorkOrderID { get; set; }
        public string StorageNo { get; set; }
        public decimal? PrestoreAmount { get; set; }
        public decimal? InterestsMoney { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sms_WorkOrderMoneyStorageService : ServiceBase<sms_WorkOrderMoneyStorage>
    {
        /// <summary>The prepaid (stored) money used on the order.</summary>
        public List<sms_WorkOrderMoneyStorage> GetWorkOrderMoneyStorage(string workOrderId)
        {
            return GetModelList(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderId));
        }

        public decimal GetWorkOrderMoneyStorageTotalMoney(string workOrderId)
        {
            return GetField<decimal?>(ParamQuery.Instance().Select("sum(PrestoreAmount)").AndWhere("WorkOrderID", workOrderId)) ?? 0;
        }

        /// <summary>
        /// Attaches the plans in moneyStorage (items {"StorageNo": …} or plain storage numbers) to
        /// the work order; a plan already on it is replaced. All or nothing: 0 when the work order
        /// is unknown, the list is empty, or a plan is not on sale; else the number attached.
        /// </summary>
        public int SubmitWorkOrderMoneyStorage(string workOrderID, JArray moneyStorage)
        {
            if (string.IsNullOrEmpty(workOrderID) || moneyStorage == null || moneyStorage.Count == 0)
                return 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                if (db.Sql("select WorkOrderID from sms_WorkOrder where WorkOrderID=@0", workOrderID).QuerySingle<string>() == null)
                    return 0;
                var rows = 0;
                foreach (var item in moneyStorage)
                {
                    var storageNo = item is JObject obj ? (string)obj["StorageNo"] : item.Type == JTokenType.String ? (string)item : null;
                    var plan = string.IsNullOrEmpty(storageNo) ? null : db.Sql(
                        "select StorageNo,PrestoreAmount,InterestsMoney from sms_MoneyStorage where StorageNo=@0 and AuditState=@1 and StartDate<=getdate() and EndDate>=getdate()",
                        storageNo, sms_MoneyStorageService.Audited).QuerySingle<sms_MoneyStorage>();
                    if (plan == null)
                    {
                        db.Rollback();
                        return 0;
                    }
                    db.Sql("delete from sms_WorkOrderMoneyStorage where WorkOrderID=@0 and StorageNo=@1", workOrderID, plan.StorageNo).Execute();
                    rows += db.Sql("insert into sms_WorkOrderMoneyStorage (WorkOrderID,StorageNo,PrestoreAmount,InterestsMoney,CreateDate) values (@0,@1,@2,@3,@4)",
                        workOrderID, plan.StorageNo, plan.PrestoreAmount ?? 0, plan.InterestsMoney ?? 0, DateTime.Now).Execute();
                }
                db.Commit();
                return rows;
            }
        }

        /// <summary>
        /// Removes a plan from the work order: the rows removed (0 when the plan is not on it),
        /// -1 when the work order is unknown.
        /// </summary>
        public int DeleteWorkOrderMoneyStorage(string workOrderID, string storageNo)
        {
            using (var db = Db.Context())
            {
                if (string.IsNullOrEmpty(workOrderID)
                    || db.Sql("select WorkOrderID from sms_WorkOrder where WorkOrderID=@0", workOrderID).QuerySingle<string>() == null)
                    return -1;
            }
            return Delete(ParamDelete.Instance().AndWhere("WorkOrderID", workOrderID).AndWhere("StorageNo", storageNo));
        }
    }
}
