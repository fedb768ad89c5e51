using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Sold goods that come back into a dealer's warehouse (table psi_warehousing); AuditState wait until the head office audits.</summary>
    public class psi_warehousingService : ServiceBase
    {
        /// <summary>
        /// A return into warehouse of the goods of the sales outbound outBillNo, sent back by
        /// logistics company and bill. msg gets the new bill number; 1 when written, 0 when the
        /// outbound is unknown.
        /// </summary>
        public int CreateWarehousing(string outBillNo, string remark, sys_warehouse warehouse, sys_user user, string logisticsCompany, string logisticsBillNo, ref string msg)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                if (db.Sql("select count(*) from psi_salesOutbound where BillNo=@0", outBillNo).QuerySingle<int>() == 0)
                    return 0;
                var billNo = PsiStock.NewBillNo("RK", "psi_warehousing");
                db.Sql("insert into psi_warehousing (BillNo,OutBillNo,Warehouse,Organize,Remark,LogisticsCompany,LogisticsBillNo,AuditState,BillDate,ComeinDate,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,'wait',@7,@7,@8,@7)",
                    billNo, outBillNo, warehouse.WarehouseCode, user.OrganizeCode, remark, logisticsCompany, logisticsBillNo, DateTime.Now, user.UserCode).Execute();
                PsiStock.CopyGoods(db, "psi_salesOutGoods", outBillNo, "psi_warehousingGoods", billNo);
                db.Commit();
                msg = billNo;
                return 1;
            }
        }
    }
}
