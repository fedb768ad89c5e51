using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Data;
using Bralera.Web.Areas.Sms.Models;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// The packages a technician puts together on a work order (table sms_WorkerPackageGoods: one
    /// row per good of package PackageCode, priced under an instant-rebate rule).
    /// </summary>
    public class sms_WorkerPackageGoodsService : ServiceBase
    {
        /// <summary>
        /// The goods (items {GoodNo, Num}) the technician has fewer of in stock than asked:
        /// {GoodNo, Num, StockNum} each; empty when he has them all.
        /// </summary>
        public List<object> CheckPackageStock(string workerCode, JArray materials)
        {
            var stock = sms_materialService.WorkerStock(workerCode);
            return (materials ?? new JArray())
                .Select(i => new { GoodNo = (string)i["GoodNo"] ?? "", Num = (int?)i["Num"] ?? 1 })
                .GroupBy(i => i.GoodNo)
                .Select(g => new { GoodNo = g.Key, Num = g.Sum(i => i.Num), StockNum = stock.TryGetValue(g.Key, out var s) ? s : 0 })
                .Where(i => i.StockNum < i.Num)
                .Cast<object>().ToList();
        }

        /// <summary>
        /// Prices goods (items {GoodNo, Num}) for the work order under the instant-rebate rule for
        /// the years of service: ruleNo's when given, else the newest that fits the order's
        /// service point and repair type. A rule gives a discount (ActivityType "2": DiscountRate)
        /// or, once the goods of its brands reach FullAmount, takes AmountReduced off them in
        /// proportion (ActivityType "1"). Lines {GoodNo, MaterialName, Num, SalePrice, UnitPrice, Money, RuleNo}.
        /// </summary>
        private List<Line> Price(IDbContext db, string workOrderID, int year, JArray materials, string ruleNo)
        {
            var lines = new List<Line>();
            foreach (var item in materials ?? new JArray())
            {
                var m = db.Sql("select MaterialCode,MaterialName,SalePrice,UsedBrand from sms_material where MaterialCode=@0 and Deleted=0", (string)item["GoodNo"] ?? "").QuerySingle<sms_material>();
                if (m == null)
                    continue;
                var num = (int?)item["Num"] ?? 1;
                var price = m.SalePrice ?? 0;
                lines.Add(new Line { GoodNo = m.MaterialCode, MaterialName = m.MaterialName, Brand = m.UsedBrand, Num = num, SalePrice = price, UnitPrice = price, Money = num * price });
            }
            var order = db.Sql("select ReceivePoint,RepairType from sms_WorkOrder where WorkOrderID=@0", workOrderID ?? "").QuerySingle();
            var rule = order == null ? null : db.Sql(@"select R.RuleNo,R.ActivityType,R.FullAmount,R.AmountReduced,R.DiscountRate from psi_demolitionRules R
where R.IsEnable=1 and R.IsPass='passed' and R.ServiceYear=@0 and @1 like R.Organize+'%' and (@2='' or R.RuleNo=@2)
and (not exists (select 1 from Psi_DemolitionRulesRepairTypeMap T where T.RuleNo=R.RuleNo) or exists (select 1 from Psi_DemolitionRulesRepairTypeMap T where T.RuleNo=R.RuleNo and T.RepairType=@3))
order by R.CheckDate desc", year, (string)order.ReceivePoint ?? "", ruleNo ?? "", (string)order.RepairType ?? "").QuerySingle();
            if (rule == null)
                return lines;
            string no = rule.RuleNo;
            var brands = db.Sql("select Brand from Psi_DemolitionRulesBrandMap where RuleNo=@0", no).QueryMany<string>();
            var fit = lines.Where(l => brands.Count == 0 || brands.Contains(l.Brand)).ToList();
            decimal sum = fit.Sum(l => l.Money);
            foreach (var l in fit)
            {
                l.RuleNo = no;
                if ((string)rule.ActivityType == "2")
                    l.Money = Math.Round(l.Money * (decimal)(rule.DiscountRate ?? 1m), 2);
                else if ((string)rule.ActivityType == "1" && sum > 0 && sum >= (decimal)(rule.FullAmount ?? 0m))
                    l.Money = Math.Round(l.Money - (decimal)(rule.AmountReduced ?? 0m) * l.Money / sum, 2);
                l.UnitPrice = l.Num == 0 ? l.UnitPrice : Math.Round(l.Money / l.Num, 2);
            }
            return lines;
        }

        private class Line
        {
            public string GoodNo { get; set; }
            public string MaterialName { get; set; }
            internal string Brand;
            public int Num { get; set; }
            public decimal SalePrice { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal Money { get; set; }
            public string RuleNo { get; set; }
        }

        /// <summary>The goods' prices for the work order under the instant-rebate rule for the years (see Price).</summary>
        public List<object> GetMaterialPriceByInstantRebate(string workOrderID, int year, JArray materials)
        {
            using (var db = Db.Context())
                return Price(db, workOrderID, year, materials, null).Cast<object>().ToList();
        }

        /// <summary>
        /// Puts a package together on the work order from the goods (items {GoodNo, Num}), priced
        /// under rule ruleNo for the years: the new PackageCode (PKyymmdd####) with its TotalMoney,
        /// or null when no good is known.
        /// </summary>
        public object CreatePackage(string workerCode, string workerName, string workOrderID, int year, JArray materials, string extend, string isPointStock, string ruleNo)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var lines = Price(db, workOrderID, year, materials, string.IsNullOrEmpty(ruleNo) ? "#" : ruleNo);
                if (lines.Count == 0)
                    return null;
                var code = StoreKeyWithType("PK", "yymmdd", 4, "sms_WorkerPackageGoods", "PackageCode");
                foreach (var l in lines)
                    db.Sql("insert into sms_WorkerPackageGoods (PackageCode,WorkOrderID,WorkerCode,WorkerName,ServiceYear,GoodNo,MaterialName,Num,SalePrice,UnitPrice,Money,Extend,IsPointStock,RuleNo,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14)",
                        code, workOrderID, workerCode, workerName, year, l.GoodNo, l.MaterialName, l.Num, l.SalePrice, l.UnitPrice, l.Money, extend, isPointStock, l.RuleNo, DateTime.Now).Execute();
                db.Commit();
                return new { PackageCode = code, TotalMoney = lines.Sum(l => l.Money) };
            }
        }

        /// <summary>Removes a package the technician put together on the work order; the rows removed.</summary>
        public int DeletePackage(string packageCode, string workOrderID, string workerCode)
        {
            return Delete(ParamDelete.Instance().AndWhere("PackageCode", packageCode).AndWhere("WorkOrderID", workOrderID).AndWhere("WorkerCode", workerCode));
        }
    }
}
