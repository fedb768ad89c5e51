using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>
    /// The goods lines of the dealers' stock bills (psi_xxxGoods: BillNo, GoodNo, Num, Price,
    /// Money) and the stock they move (wsi_warehouseStock: WarehouseCode, MaterialCode, StockNum).
    /// </summary>
    public static class PsiStock
    {
        /// <summary>A new bill number: prefix, yyMMdd and a four-digit running number of the table's BillNo.</summary>
        public static string NewBillNo(string prefix, string table)
        {
            return new ServiceBase().StoreKeyWithType(prefix, "yymmdd", 4, table, "BillNo");
        }

        /// <summary>
        /// Writes the goods of a JSON list (GoodNo or MaterialCode, Num, Price; the material's
        /// SalePrice when no price is given) under billNo; the bill's total money.
        /// </summary>
        public static decimal AddGoods(IDbContext db, string goodsTable, string billNo, dynamic materials)
        {
            decimal total = 0;
            foreach (var item in materials)
            {
                string goodNo = (string)(item["GoodNo"] ?? item["MaterialCode"]);
                var num = Convert.ToDecimal((string)(item["Num"] ?? item["num"]) ?? "0");
                var priceText = (string)(item["Price"] ?? item["price"]);
                decimal price = string.IsNullOrEmpty(priceText)
                    ? db.Sql("select SalePrice from sms_material where MaterialCode=@0", goodNo).QuerySingle<decimal?>() ?? 0
                    : Convert.ToDecimal(priceText);
                db.Sql("insert into " + goodsTable + " (BillNo,GoodNo,Num,Price,Money) values (@0,@1,@2,@3,@4)", billNo, goodNo, num, price, num * price).Execute();
                total += num * price;
            }
            return total;
        }

        /// <summary>Copies the goods lines of one bill to another; the lines copied.</summary>
        public static int CopyGoods(IDbContext db, string fromTable, string fromBill, string toTable, string toBill)
        {
            return db.Sql("insert into " + toTable + " (BillNo,GoodNo,Num,Price,Money) select @0,GoodNo,Num,Price,Money from " + fromTable + " where BillNo=@1", toBill, fromBill).Execute();
        }

        /// <summary>Moves the goods of billNo out of warehouse from and into warehouse to (either may be null); the lines moved.</summary>
        public static int Move(IDbContext db, string goodsTable, string billNo, string from, string to)
        {
            var lines = db.Query("select GoodNo,Num from " + goodsTable + " where BillNo=@p0", new List<object> { billNo });
            foreach (var line in lines)
            {
                var goodNo = Convert.ToString(line["GoodNo"]);
                var num = Convert.ToDecimal(line["Num"] ?? 0m);
                if (!string.IsNullOrEmpty(from))
                    Add(db, from, goodNo, -num);
                if (!string.IsNullOrEmpty(to))
                    Add(db, to, goodNo, num);
            }
            return lines.Count;
        }

        private static void Add(IDbContext db, string warehouse, string goodNo, decimal num)
        {
            if (db.Sql("update wsi_warehouseStock set StockNum=isnull(StockNum,0)+@0 where WarehouseCode=@1 and MaterialCode=@2", num, warehouse, goodNo).Execute() == 0)
                db.Sql("insert into wsi_warehouseStock (WarehouseCode,MaterialCode,StockNum) values (@0,@1,@2)", warehouse, goodNo, num).Execute();
        }
    }
}
