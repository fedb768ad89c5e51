using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A dealer's return of stock from Warehouse to the one above it, ReceiveWarehouse (table psi_recycling).</summary>
    public class psi_recycling
    {
        public string BillNo { get; set; }
        public string Warehouse { get; set; }
        public string ReceiveWarehouse { get; set; }
        public string Organize { get; set; }
        public string AuditState { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class psi_recyclingService : ServiceBase<psi_recycling>
    {
        /// <summary>The return billNo is granted: its goods move from the dealer's warehouse to the one above. 1 when moved; 0 when the bill is unknown.</summary>
        public int Audit(string billNo)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var bill = db.Sql("select Warehouse,ReceiveWarehouse from psi_recycling where BillNo=@0 and AuditState='wait'", billNo).QuerySingle();
                if (bill == null)
                    return 0;
                PsiStock.Move(db, "psi_recyclingGoods", billNo, (string)bill.Warehouse, (string)bill.ReceiveWarehouse);
                db.Commit();
                return 1;
            }
        }
    }
}
