using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The goods of a shipment (table psi_transferOutGoods).</summary>
    public class psi_transferOutGoodsService : ServiceBase
    {
        /// <summary>
        /// Ships the out bill: its goods leave its warehouse, the bill takes status["status"] and
        /// status["comment"], and a transfer (psi_transfer) to the receiving warehouse waits for
        /// receipt. 1 when shipped; 0 when the bill is unknown or no longer waiting.
        /// </summary>
        public int Audit(string billNo, Dictionary<string, object> status, string workerCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var bill = db.Sql("select BillNo,Warehouse,ReceiveWarehouse,Organize,TotalMoney from psi_transferOut where BillNo=@0 and AuditState='wait'", billNo).QuerySingle();
                if (bill == null)
                    return 0;
                db.Sql("update psi_transferOut set AuditState=@0,AuditReason=@1,AuditPerson=@2,AuditDate=@3 where BillNo=@4",
                    Convert.ToString(status["status"]), Convert.ToString(status["comment"]), workerCode, DateTime.Now, billNo).Execute();
                PsiStock.Move(db, "psi_transferOutGoods", billNo, (string)bill.Warehouse, null);
                var transferNo = PsiStock.NewBillNo("DB", "psi_transfer");
                db.Sql("insert into psi_transfer (BillNo,SourceBillNo,OutWarehouse,Warehouse,WarehouseCode,Organize,TotalMoney,ApproveState,CreatePerson,CreateDate,BillDate) values (@0,@1,@2,@3,@3,@4,@5,'wait',@6,@7,@7)",
                    transferNo, billNo, (string)bill.Warehouse, (string)bill.ReceiveWarehouse, (string)bill.Organize, (decimal?)bill.TotalMoney, workerCode, DateTime.Now).Execute();
                PsiStock.CopyGoods(db, "psi_transferOutGoods", billNo, "psi_transferGoods", transferNo);
                db.Commit();
                return 1;
            }
        }
    }
}
