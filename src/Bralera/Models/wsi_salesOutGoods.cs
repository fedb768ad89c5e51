using System;
using Bralera.Core;
using Bralera.Data;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>The lines of the technicians' requisitions (table wsi_salesOutGoods).</summary>
    public class wsi_salesOutGoodsService : ServiceBase
    {
        /// <summary>Adds the materials (items {MaterialCode, Num, SalePrice}) to the bill and its total; the lines added (0 when an item has no code or no positive number).</summary>
        private static int AddLines(IDbContext db, string billNo, JArray materials)
        {
            decimal total = 0;
            var lines = 0;
            foreach (var item in materials ?? new JArray())
            {
                var code = ((string)item["MaterialCode"] ?? "").Trim();
                var num = item["Num"] == null ? 0 : Convert.ToDecimal(item["Num"]);
                var price = item["SalePrice"] == null ? 0 : Convert.ToDecimal(item["SalePrice"]);
                if (code.Length == 0 || num <= 0)
                    return 0;
                db.Sql("insert into wsi_salesOutGoods (BillNo,GoodNo,Num,UnitPrice,Money) values (@0,@1,@2,@3,@4)", billNo, code, num, price, num * price).Execute();
                total += num * price;
                lines++;
            }
            db.Sql("update wsi_salesOut set TotalMoney=isnull(TotalMoney,0)+@0 where BillNo=@1", total, billNo).Execute();
            return lines;
        }

        /// <summary>A new requisition (LL + date + number, status applied) of the technician for the work order with the materials: its lines, 0 when nothing was written.</summary>
        public int CreateSalesOutBySingle(string workerCode, string workOrderId, JArray materials, string remark)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var billNo = StoreKeyWithType(db, "LL", "yymmdd", 5, "wsi_salesOut", "BillNo");
                db.Sql("insert into wsi_salesOut (BillNo,WorkOrderID,WorkerID,NetPointCode,Status,TotalMoney,Remark,CreatePerson,CreateDate) values (@0,@1,@2,(select OrganizeName from sms_worker where WorkerCode=@2),@3,0,@4,@2,@5)",
                    billNo, workOrderId, workerCode, wsi_salesOutService.Applied, remark, DateTime.Now).Execute();
                var lines = AddLines(db, billNo, materials);
                if (lines > 0)
                    db.Commit();
                return lines;
            }
        }

        /// <summary>Adds the materials to the technician's open requisition bill: its new lines, 0 when nothing was written.</summary>
        public int CreateSalesOut(string workerCode, string workOrderId, JArray materials, string remark, wsi_salesOut bill)
        {
            if (bill == null || bill.WorkerID != workerCode)
                return 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                var lines = AddLines(db, bill.BillNo, materials);
                if (lines > 0)
                    db.Commit();
                return lines;
            }
        }
    }
    /// <summary>A line of a sales-out order (table wsi_salesOutGoods).</summary>
    public class wsi_salesOutGoods
    {
        public string RowId { get; set; }
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public string ManagementStyle { get; set; }
        public string MaterialGroup { get; set; }
        public string Model { get; set; }
        public decimal Num { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Money { get; set; }
        public string Specifications { get; set; }
        public string Unit { get; set; }
        public int FEntryID { get; set; }
    }
}
