using System;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>The stock of each material in a warehouse as the ERP counted it, by bill (table psi_StockCheck).</summary>
    public class psi_StockCheckService : ServiceBase
    {
        /// <summary>
        /// Keeps the stock pushed under the bill: the bill's lines are replaced by one per item
        /// ({"MaterialCode", "Num"}) of the array. Lines written (items without a material are left out).
        /// </summary>
        public int UpdateWarehouseStockByKingDee(dynamic stock, string warehouseCode, string billNo)
        {
            var items = stock as JArray ?? new JArray();
            int count = 0;
            var now = DateTime.Now;
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("delete from psi_StockCheck where BillNo=@0", billNo).Execute();
                foreach (var item in items)
                {
                    var code = item is JObject o ? (string)o["MaterialCode"] : null;
                    if (string.IsNullOrEmpty(code))
                        continue;
                    count += db.Sql("insert into psi_StockCheck (BillNo,WarehouseCode,MaterialCode,Num,CheckDate) values (@0,@1,@2,@3,@4)",
                        billNo, warehouseCode, code, (decimal?)item["Num"] ?? 0, now).Execute();
                }
                db.Commit();
            }
            return count;
        }
    }
}
