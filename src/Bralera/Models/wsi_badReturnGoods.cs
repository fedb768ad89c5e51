using System;
using Bralera.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Bralera.Models
{

    public class wsi_badReturnGoodsService : ServiceBase<wsi_badReturnGoods>
    {
        public const string NewParts = "577";
        public const string OldParts = "578";

        /// <summary>
        /// A return (TH + date + number, AuditState passed) of the materials (items {MaterialCode,
        /// Num, SalePrice, MaterialGroup}) for the work order: each leaves the technician's stock of
        /// its group. The bill number, or "" when an item is not in his stock (nothing written).
        /// </summary>
        public string CreateReturn(string workerCode, JArray materials, string workOrderId, string remark)
        {
            if (materials == null || materials.Count == 0)
                return "";
            using (var db = Db.Context().UseTransaction(true))
            {
                var billNo = StoreKeyWithType(db, "TH", "yymmdd", 5, "wsi_badReturn", "BillNo");
                decimal total = 0;
                foreach (var item in materials)
                {
                    var code = ((string)item["MaterialCode"] ?? "").Trim();
                    var num = item["Num"] == null ? 0 : Convert.ToDecimal(item["Num"]);
                    var price = item["SalePrice"] == null ? 0 : Convert.ToDecimal(item["SalePrice"]);
                    var group = (string)item["MaterialGroup"] == OldParts ? OldParts : NewParts;
                    var column = group == OldParts ? "RecoveryNum" : "NormalNum";
                    if (num <= 0 || db.Sql("update wsi_warehouseStock set " + column + "=" + column + "-@0,Num=Num-@0 where WorkerCode=@1 and MaterialCode=@2 and " + column + ">=@0",
                        num, workerCode, code).Execute() == 0)
                        return "";
                    db.Sql("insert into wsi_badReturnGoods (BillNo,GoodNo,Num,UnitPrice,Money,MaterialGroup) values (@0,@1,@2,@3,@4,@5)", billNo, code, num, price, num * price, group).Execute();
                    total += num * price;
                }
                db.Sql("insert into wsi_badReturn (BillNo,WorkOrderID,WorkerID,AuditState,TotalMoney,Remark,CreatePerson,CreateDate) values (@0,@1,@2,'passed',@3,@4,@2,@5)",
                    billNo, workOrderId, workerCode, total, remark, DateTime.Now).Execute();
                db.Commit();
                return billNo;
            }
        }
        /// <summary>The ERP rejects a return notice: its parts go back into the technician's stock (sms_WorkerStock); the lines booked, 0 when it failed.</summary>
        public int BackReturn(List<sms_WorkOrderMaterials> materials, string billNo, string workerCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                try
                {
                    foreach (var m in materials)
                        db.Sql("insert into sms_WorkerStock (WorkerCode,MaterialCode,Num,SerialNum,BillNo,CreateDate) values (@0,@1,@2,@3,@4,@5)",
                            workerCode, m.GoodNo, m.Num, m.SerialNum, billNo, DateTime.Now).Execute();
                    db.Commit();
                    return materials.Count;
                }
                catch
                {
                    db.Rollback();
                    return 0;
                }
            }
        }
    }
    /// <summary>A line of a return notice (table wsi_badReturnGoods).</summary>
    public class wsi_badReturnGoods
    {
        public string RowId { get; set; }
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public int? Num { get; set; }
        public string MaterialGroup { get; set; }
        public string ManagementStyle { get; set; }
        public string Unit { get; set; }
        public decimal? UnitPrice { get; set; }
        public string SerialNum { get; set; }
    }
}
