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
                db.Sql("update sms_ConsumerPrestoreMap set UsedMoney=UsedMoney+@0,AmountLess=AmountLess-@0,UpdateDate=@1 where ID=@2", money, now, (int)balance.ID).Execute();
                db.Sql("insert into sms_ConsumerStorageLog (ConsumerID,SaleOrderNo,PrincipalMoney,InterestsMoney,PayMoney,platform,PayStatus,PayType,Remark,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9)",
                    (string)balance.ConsumerID, orderNo, -money, 0m, 0m, "balance", sms_ConsumerStorageLogService.Paid, "余额支付", repair?.Remark ?? "保养滤芯费用", now).Execute();
                db.Sql("update sms_WXRepair set IsPay=1,PayType=@0,PayDate=@1 where RepairOrder=@2", "余额支付", now, orderNo).Execute();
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
