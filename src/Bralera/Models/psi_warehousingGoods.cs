using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The goods of a return into stock (table psi_warehousingGoods).</summary>
    public class psi_warehousingGoodsService : ServiceBase
    {
        /// <summary>
        /// The head office audits the waiting return billNo with audit.status (passed or reject)
        /// and audit.comment; passed, the goods enter the bill's warehouse. 1 when audited.
        /// </summary>
        public int Audit(string billNo, dynamic audit)
        {
            string status = audit.status;
            string comment = audit.comment;
            using (var db = Db.Context().UseTransaction(true))
            {
                var warehouse = db.Sql("select Warehouse from psi_warehousing where BillNo=@0 and AuditState='wait'", billNo).QuerySingle<string>();
                if (warehouse == null)
                    return 0;
                db.Sql("update psi_warehousing set AuditState=@0,AuditReason=@1,AuditDate=@2 where BillNo=@3", status, comment, DateTime.Now, billNo).Execute();
                if (status == "passed")
                    PsiStock.Move(db, "psi_warehousingGoods", billNo, null, warehouse);
                db.Commit();
                return 1;
            }
        }
    }
}
