using System.Collections.Generic;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>A material issue pushed by the Kingdee ERP.</summary>
    public class sms_SalesOutKingdee
    {
        public int Fid { get; set; }
        public string FOrderNo { get; set; }
        public string FNote { get; set; }
        public decimal? Money { get; set; }
        public KingdeeNumber F_calbevo_BaseProperty { get; set; }
        public List<ProductEntity> ProductsEntity { get; set; }
    }

    /// <summary>Material issues pushed by the Kingdee ERP, kept as sales-out orders (tables wsi_salesOut, wsi_salesOutGoods).</summary>
    public class sms_SalesOutKingdeeService : ServiceBase
    {
        /// <summary>A new sales-out number: XC + yymmdd + 5 digits.</summary>
        public string GetNewIDs()
        {
            return StoreKeyWithType("XC", "yymmdd", 5, "wsi_salesOut", "BillNo");
        }

        private static void Add(IDbContext db, string table, object model)
        {
            db.Insert(table, model).AutoMap().Execute();
        }

        /// <summary>Saves the order and its lines, all or nothing; the rows written, 0 when it failed.</summary>
        public int AddOrder(wsi_salesOut order, List<wsi_salesOutGoods> goods)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                try
                {
                    Add(db, "wsi_salesOut", order);
                    foreach (var line in goods)
                        Add(db, "wsi_salesOutGoods", line);
                    db.Commit();
                    return goods.Count + 1;
                }
                catch
                {
                    db.Rollback();
                    return 0;
                }
            }
        }

        /// <summary>The ERP deletes or rejects ("Rejset") its documents (Ids: the ERP's Fid) of OrderType; the rows changed.</summary>
        public int DeleteOrder(sms_DeleteOrderKingdee model)
        {
            var rows = 0;
            foreach (var id in model.Ids ?? new List<string>())
            {
                var update = ParamUpdate.Instance().Update("wsi_salesOut").Column("AuditState", model.OperateType == "Delete" ? "Deleted" : "Rejected").AndWhere("Fid", id);
                rows += new wsi_salesOutService().Update(update);
            }
            return rows;
        }
    }
}
