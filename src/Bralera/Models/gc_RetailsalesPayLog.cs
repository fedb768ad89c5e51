using System;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>
    /// Money received from a consumer (table gc_RetailsalesPayLog), bound to a sales order
    /// (BillNo) now or later; IsRefund once given back.
    /// </summary>
    public class gc_RetailsalesPayLogService : ServiceBase
    {
        /// <summary>
        /// Records a payment (a new PayLogBillNo) of the consumer at the address; with a sales
        /// order its paid and owed money change by payMoney. 1 when written.
        /// </summary>
        public int UpdatePayLog(string billNo, string consumerAddressId, string payAccount, string payName, string payPic, DateTime? payDate, string payType,
            string bankAccount, decimal payMoney, string payPerson, string payRemark, string consumerId, bool isRefund, IDbContext db, string createPerson, string source, int state)
        {
            var payLogBillNo = StoreKeyWithType("SK", "yymmdd", 4, "gc_RetailsalesPayLog", "PayLogBillNo");
            using (var own = Db.Context().UseTransaction(true))
            {
                own.Sql("insert into gc_RetailsalesPayLog (PayLogBillNo,BillNo,ConsumerAddressId,ConsumerID,PayAccount,PayName,PayPic,PayDate,PayType,BankAccount,PayMoney,PayPerson,PayRemark,IsRefund,Source,State,Deleted,CreatePerson,CreateDate) "
                    + "values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15,0,@16,@17)",
                    payLogBillNo, billNo, string.IsNullOrEmpty(consumerAddressId) ? (int?)null : Convert.ToInt32(consumerAddressId), consumerId, payAccount, payName, payPic, payDate,
                    payType, bankAccount, payMoney, payPerson, payRemark, isRefund, source, state, createPerson, DateTime.Now).Execute();
                if (!string.IsNullOrEmpty(billNo))
                    Pay(own, billNo, payMoney);
                own.Commit();
            }
            return 1;
        }

        /// <summary>Binds the payment payLogBillNo to the sales order billNo. 1 when bound; -1 when it was refunded; 0 when unknown.</summary>
        public int UpdateRetailsalesPayLogByBillNo(IDbContext db, string userCode, string payLogBillNo, string billNo)
        {
            using (var own = Db.Context().UseTransaction(true))
            {
                var log = own.Sql("select PayMoney,IsRefund,BillNo from gc_RetailsalesPayLog where PayLogBillNo=@0 and Deleted=0", payLogBillNo).QuerySingle();
                if (log == null)
                    return 0;
                if (log.IsRefund == true)
                    return -1;
                if (!string.IsNullOrEmpty((string)log.BillNo))
                    Pay(own, (string)log.BillNo, -(decimal)(log.PayMoney ?? 0m));
                own.Sql("update gc_RetailsalesPayLog set BillNo=@0,UpdatePerson=@1,UpdateDate=@2 where PayLogBillNo=@3", billNo, userCode, DateTime.Now, payLogBillNo).Execute();
                Pay(own, billNo, (decimal)(log.PayMoney ?? 0m));
                own.Commit();
                return 1;
            }
        }

        /// <summary>Gives the payment back (refunded, with the remark); a bound order's paid money drops. 1 when refunded; 0 when unknown or refunded already.</summary>
        public int RetailsalesPayLogReFoundNew(string payLogBillNo, string remark, string userCode, string source)
        {
            using (var own = Db.Context().UseTransaction(true))
            {
                var log = own.Sql("select PayMoney,BillNo from gc_RetailsalesPayLog where PayLogBillNo=@0 and Deleted=0 and (IsRefund is null or IsRefund=0)", payLogBillNo).QuerySingle();
                if (log == null)
                    return 0;
                own.Sql("update gc_RetailsalesPayLog set IsRefund=1,ReFoundReason=@0,ReFoundDate=@2,UpdatePerson=@1,UpdateDate=@2 where PayLogBillNo=@3", remark, userCode, DateTime.Now, payLogBillNo).Execute();
                if (!string.IsNullOrEmpty((string)log.BillNo))
                    Pay(own, (string)log.BillNo, -(decimal)(log.PayMoney ?? 0m));
                own.Commit();
                return 1;
            }
        }

        private static void Pay(IDbContext db, string billNo, decimal money)
        {
            db.Sql("update gc_Retailsales set PayMoney=isnull(PayMoney,0)+@0,NotPayMoney=isnull(NotPayMoney,0)-@0 where BillNo=@1", money, billNo).Execute();
        }
    }
}
