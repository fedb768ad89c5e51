using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The goods of a transfer (table psi_transferGoods).</summary>
    public class psi_transferGoodsService : ServiceBase
    {
        /// <summary>
        /// The receiving warehouse confirms the transfer billNo (its own bill, or the transfer of the
        /// shipment billNo): the goods enter it. 1 when received; 0 when there is no such waiting transfer.
        /// </summary>
        public int Audit(string billNo, string warehouseCode, Dictionary<string, object> status, string workerCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var bill = Waiting(db, billNo, warehouseCode);
                if (bill == null)
                    return 0;
                db.Sql("update psi_transfer set ApproveState=@0,ApproveReason=@1,ApprovePerson=@2,ApproveDate=@3 where BillNo=@4",
                    Convert.ToString(status["status"]), Convert.ToString(status["comment"]), workerCode, DateTime.Now, (string)bill.BillNo).Execute();
                PsiStock.Move(db, "psi_transferGoods", (string)bill.BillNo, null, warehouseCode);
                db.Commit();
                return 1;
            }
        }

        /// <summary>
        /// The receiver refuses the transfer billNo (reason): the goods go back into the warehouse
        /// that shipped them and a new shipment of the same goods waits there. 1 when done.
        /// </summary>
        public int CreateTransfer(string billNo, string reason, Dictionary<string, object> status, string workerCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var bill = Waiting(db, billNo, null);
                if (bill == null)
                    return 0;
                db.Sql("update psi_transfer set ApproveState='reject',ApproveReason=@0,ApprovePerson=@1,ApproveDate=@2 where BillNo=@3", reason, workerCode, DateTime.Now, (string)bill.BillNo).Execute();
                PsiStock.Move(db, "psi_transferGoods", (string)bill.BillNo, null, (string)bill.OutWarehouse);
                var outNo = PsiStock.NewBillNo("CK", "psi_transferOut");
                db.Sql("insert into psi_transferOut (BillNo,SourceBillNo,Warehouse,ReceiveWarehouse,Organize,TotalMoney,AuditState,CreatePerson,CreateDate) "
                    + "select @0,SourceBillNo,Warehouse,ReceiveWarehouse,Organize,TotalMoney,'wait',@1,@2 from psi_transferOut where BillNo=@3",
                    outNo, workerCode, DateTime.Now, (string)bill.SourceBillNo).Execute();
                PsiStock.CopyGoods(db, "psi_transferGoods", (string)bill.BillNo, "psi_transferOutGoods", outNo);
                db.Commit();
                return 1;
            }
        }

        private static dynamic Waiting(Data.IDbContext db, string billNo, string warehouseCode)
        {
            return db.Sql("select BillNo,SourceBillNo,OutWarehouse,Warehouse from psi_transfer where (BillNo=@0 or SourceBillNo=@0) and ApproveState='wait'"
                + (warehouseCode == null ? "" : " and Warehouse=@1"), billNo, warehouseCode).QuerySingle();
        }
    }
}
