using System.Collections.Generic;
using Bralera.Core;
using Bralera.Data;
using Newtonsoft.Json.Linq;
using Stubs.Kingdee;

namespace Bralera.Models
{
    /// <summary>What each technician holds of each material (table wsi_warehouseStock): new parts (NormalNum), old ones (RecoveryNum), both (Num).</summary>
    public class wsi_warehouseStockService : ServiceBase
    {
        /// <summary>Whether the technician holds at least num new parts of the material.</summary>
        public bool CheckWorkerStock(string workerCode, string materialCode, int num)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkerCode", workerCode).AndWhere("MaterialCode", materialCode).AndWhere("NormalNum", num, Cp.GreaterEqual)) > 0;
        }

        /// <summary>
        /// Takes the materials used on a work order (materials {MaterialCode, Num}, or its lines in
        /// sms_WorkOrderMaterials when null) out of the technician's new parts, or puts them back with
        /// giveBack; saleMoney is added to the credit his warehouse has used. Without allowShort a line
        /// he does not hold enough of undoes everything (-1). The lines moved. db (optional) is the caller's context.
        /// </summary>
        public int UpdateWorkerSaleAndStock(IDbContext db, string workOrderId, string workerCode, bool giveBack, JArray materials, decimal saleMoney, bool allowShort)
        {
            var own = db == null;
            db = db ?? Db.Context().UseTransaction(true);
            try
            {
                var lines = new List<KeyValuePair<string, decimal>>();
                if (materials != null)
                {
                    foreach (var item in materials)
                        lines.Add(new KeyValuePair<string, decimal>((string)item["MaterialCode"], item["Num"] == null ? 0 : (decimal)item["Num"]));
                }
                else
                {
                    foreach (dynamic m in db.Sql("select GoodNo,Num from sms_WorkOrderMaterials where BillNo=@0 and Num>0", workOrderId).QueryMany<object>())
                        lines.Add(new KeyValuePair<string, decimal>((string)m.GoodNo, System.Convert.ToDecimal(m.Num)));
                }
                var moved = 0;
                foreach (var line in lines)
                {
                    var delta = giveBack ? line.Value : -line.Value;
                    var rows = db.Sql("update wsi_warehouseStock set NormalNum=NormalNum+@0,Num=Num+@0 where WorkerCode=@1 and MaterialCode=@2 and (@3=1 or NormalNum+@0>=0)",
                        delta, workerCode, line.Key, allowShort ? 1 : 0).Execute();
                    if (rows == 0 && !allowShort)
                    {
                        db.Rollback();
                        return -1;
                    }
                    moved += rows;
                }
                if (saleMoney != 0)
                    db.Sql("update sys_warehouse set UsedLimited=isnull(UsedLimited,0)+@0 where WarehouseCode=@1", saleMoney, workerCode).Execute();
                if (own)
                    db.Commit();
                return moved;
            }
            finally
            {
                if (own)
                    db.Dispose();
            }
        }

        /// <summary>Posts the returns (passed and not posted yet) to the Kingdee ERP and keeps the number it gave each; the bills posted.</summary>
        public int CheckAndPostKingdeeByReturn(List<string> billNos, string operatorCode, bool repost)
        {
            var posted = 0;
            using (var db = Db.Context())
            {
                foreach (var billNo in billNos)
                {
                    var bill = db.Sql("select BillNo,KingdeeNo from wsi_badReturn where BillNo=@0 and AuditState='passed'", billNo).QuerySingle();
                    if (bill == null || (!repost && !string.IsNullOrEmpty((string)bill.KingdeeNo)))
                        continue;
                    var goods = db.Sql("select GoodNo,Num,UnitPrice,MaterialGroup from wsi_badReturnGoods where BillNo=@0", billNo).QueryMany<object>();
                    var number = KingdeeCloud.Save("STK_MisDelivery", billNo, Newtonsoft.Json.JsonConvert.SerializeObject(new { BillNo = billNo, Operator = operatorCode, Goods = goods }));
                    if (number != null)
                        posted += db.Sql("update wsi_badReturn set KingdeeNo=@0 where BillNo=@1", number, billNo).Execute();
                }
            }
            return posted;
        }
    }
}
