using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The goods of a sales outbound (table psi_salesOutGoods).</summary>
    public class psi_salesOutGoodsService : ServiceBase
    {
        /// <summary>The waiting outbound billNo is sent: its goods leave warehouseCode. 1 when sent; 0 when the bill is unknown or not waiting.</summary>
        public int Audit(string billNo, string warehouseCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                if (db.Sql("select count(*) from psi_salesOutbound where BillNo=@0 and AuditState='wait'", billNo).QuerySingle<int>() == 0)
                    return 0;
                PsiStock.Move(db, "psi_salesOutGoods", billNo, warehouseCode, null);
                db.Commit();
                return 1;
            }
        }
    }
}
