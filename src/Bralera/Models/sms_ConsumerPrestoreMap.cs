using System;
using Bralera.Core;
using Bralera.Data;
using System.Collections.Generic;

namespace Bralera.Models
{

    public class sms_ConsumerPrestoreMapService : ServiceBase<sms_ConsumerPrestoreMap>
    {
        /// <summary>Credits money to the consumer's balance with the organize (a row is made when there is none).</summary>
        public static void AddBalance(IDbContext db, string consumerID, string organize, decimal money)
        {
            var now = DateTime.Now;
            if (db.Sql("update sms_ConsumerPrestoreMap set TotalMoney=TotalMoney+@0,AmountLess=AmountLess+@0,UpdateDate=@1 where ConsumerID=@2 and Organize=@3",
                    money, now, consumerID, organize ?? "").Execute() == 0)
                db.Sql("insert into sms_ConsumerPrestoreMap (ConsumerID,Organize,TotalMoney,UsedMoney,AmountLess,UpdateDate) values (@0,@1,@2,@3,@2,@4)",
                    consumerID, organize ?? "", money, 0m, now).Execute();
        }

        /// <summary>
        /// Pays a repair report's maintenance fee from the balance of the consumer with this mobile
        /// (with organize, or supplyOrganize, when given; else any of his balances): the balance is
        /// debited, the payment logged, the report marked paid. 1 when paid; 0 when the amount is
        /// not positive or no balance covers it. On db when given (the caller commits), else in a
        /// transaction of its own.
        /// </summary>
        public int ConsumerBaoYangMoneyUpdate(IDbContext db, string mobile, string organize, decimal money, string orderNo, sms_WXRepair repair, string supplyOrganize)
        {
            if (money <= 0 || string.IsNullOrEmpty(mobile))
                return 0;
            var own = db == null;
            db = db ?? Db.Context().UseTransaction(true);
            try
            {
                var org = string.IsNullOrEmpty(organize) ? supplyOrganize : organize;
                var balance = db.Sql("select A.ID,A.ConsumerID,A.Organize from sms_ConsumerPrestoreMap A inner join sms_Consumer B on B.ConsumerID=A.ConsumerID where B.Mobile=@0 and A.AmountLess>=@1 and (@2='' or A.Organize=@2) order by A.ID",
                    mobile, money, org ?? "").QuerySingle();
                if (balance == null)
                    return 0;
                var now = DateTime.Now;
                Debit(db, balance, money, orderNo, repair?.Remark ?? "保养滤芯费用", now);
                db.Sql("update sms_WXRepair set IsPay=1,PayType=@0,PayDate=@1 where RepairOrder=@2", BalancePay, now, orderNo).Execute();
                if (own)
                    db.Commit();
                return 1;
            }
            finally
            {
                if (own)
                    db.Dispose();
            }
        }
        /// <summary>Takes the ERP's refunds of prepaid money off the consumers' balances (AmountLess); the balances changed.</summary>
        public int Refund(List<psi_SalesRefundKingdee> refunds)
        {
            var rows = 0;
            using (var db = Db.Context())
                foreach (var refund in refunds)
                    rows += db.Sql("update sms_ConsumerPrestoreMap set AmountLess=isnull(AmountLess,0)-@1 where ConsumerID=@0", refund.ConsumerID, refund.RefundMoney).Execute();
            return rows;
        }

        /// <summary>The pay type of a payment from the balance; the log platform of a withdrawal.</summary>
        public const string BalancePay = "余额支付";
        public const string Withdrawal = "withdrawal";

        /// <summary>Takes money from the balance row (ID, ConsumerID) and logs it as paying orderNo.</summary>
        private static void Debit(IDbContext db, dynamic balance, decimal money, string orderNo, string remark, DateTime now)
        {
            db.Sql("update sms_ConsumerPrestoreMap set UsedMoney=UsedMoney+@0,AmountLess=AmountLess-@0,UpdateDate=@1 where ID=@2", money, now, (int)balance.ID).Execute();
            db.Sql("insert into sms_ConsumerStorageLog (ConsumerID,SaleOrderNo,PrincipalMoney,InterestsMoney,PayMoney,platform,PayStatus,PayType,Remark,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9)",
                (string)balance.ConsumerID, orderNo, -money, 0m, 0m, "balance", sms_ConsumerStorageLogService.Paid, BalancePay, remark, now).Execute();
        }

        /// <summary>
        /// Pays a package order (psi_salesOrder) from its consumer's balance (with organize when
        /// given, else any balance that covers it): the balance is debited, the payment logged, the
        /// order and the consumer's package marked paid. 1 when paid; 0 when no balance covers the
        /// amount; -1 when the order is unknown or has no amount; -2 when it is paid already.
        /// </summary>
        public int PayOrderFromBalance(string orderNo, string organize)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var order = db.Sql("select A.BillNo,A.ConsumerID,A.PayMoeny,A.IsPay,B.GoodName from psi_salesOrder A left join psi_salesOrderGoods B on B.BillNo=A.BillNo where A.BillNo=@0",
                    orderNo ?? "").QuerySingle();
                if (order == null || order.PayMoeny == null || (decimal)order.PayMoeny <= 0)
                    return -1;
                if (order.IsPay != null && Convert.ToBoolean(order.IsPay))
                    return -2;
                decimal money = order.PayMoeny;
                var balance = db.Sql("select ID,ConsumerID from sms_ConsumerPrestoreMap where ConsumerID=@0 and AmountLess>=@1 and (@2='' or Organize=@2) order by ID",
                    (string)order.ConsumerID, money, organize ?? "").QuerySingle();
                if (balance == null)
                    return 0;
                var now = DateTime.Now;
                Debit(db, balance, money, orderNo, (string)order.GoodName, now);
                db.Sql("update psi_salesOrder set IsPay=1,PayType=@0,PayDate=@1 where BillNo=@2", BalancePay, now, orderNo).Execute();
                db.Sql("update sms_consumerProduct set Status=@0 where SaleOrderID=@1", sms_consumerProductService.Paid, orderNo).Execute();
                db.Commit();
                return 1;
            }
        }

        /// <summary>
        /// Withdraws the balances (principal and interest) of the consumer with this mobile (with
        /// organize when given) whose AllowWithdrawalDate has come: each is emptied and logged as a
        /// withdrawal waiting to be paid out. The money withdrawn; 0 when there is none to withdraw.
        /// </summary>
        public decimal WithdrawalStorage(string mobile, string organize)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var now = DateTime.Now;
                var total = 0m;
                foreach (dynamic b in db.Sql("select A.ID,A.ConsumerID,A.AmountLess,A.InterestsAmount from sms_ConsumerPrestoreMap A inner join sms_Consumer B on B.ConsumerID=A.ConsumerID"
                    + " where B.Mobile=@0 and B.Deleted=0 and A.AllowWithdrawalDate<=@1 and A.AmountLess+A.InterestsAmount>0 and (@2='' or A.Organize=@2) order by A.ID",
                    mobile ?? "", now, organize ?? "").QueryMany<object>())
                {
                    decimal principal = b.AmountLess, interests = b.InterestsAmount;
                    db.Sql("update sms_ConsumerPrestoreMap set UsedMoney=UsedMoney+@0,AmountLess=0,InterestsAmount=0,UpdateDate=@1 where ID=@2", principal, now, (int)b.ID).Execute();
                    db.Sql("insert into sms_ConsumerStorageLog (ConsumerID,PrincipalMoney,InterestsMoney,PayMoney,platform,PayStatus,Remark,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7)",
                        (string)b.ConsumerID, -principal, -interests, principal + interests, Withdrawal, sms_ConsumerStorageLogService.ToPay, "提现", now).Execute();
                    total += principal + interests;
                }
                db.Commit();
                return total;
            }
        }
    }
    /// <summary>A consumer's pre-deposit balance (table sms_ConsumerPrestoreMap).</summary>
    public class sms_ConsumerPrestoreMap
    {
        /// <summary>Column names.</summary>
        public static class _
        {
            public const string ConsumerID = "ConsumerID";
    }
        public string ConsumerID { get; set; }
        public decimal? AmountLess { get; set; }
    }
}
