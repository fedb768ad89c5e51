using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A movement of a consumer's stored value (table sms_ConsumerStorageLog): a recharge by a
    /// pre-deposit plan (PrincipalMoney + InterestsMoney, paid as PayMoney on sales order
    /// SaleOrderNo) or a payment from the balance (negative PrincipalMoney).
    /// </summary>
    public class sms_ConsumerStorageLog
    {
        public int ID { get; set; }
        public string ConsumerID { get; set; }
        public string StorageNo { get; set; }
        public string SaleOrderNo { get; set; }
        public decimal? PrincipalMoney { get; set; }
        public decimal? InterestsMoney { get; set; }
        public decimal? PayMoney { get; set; }
        public string PayStatus { get; set; }
        public string Remark { get; set; }
        public string Type { get; set; }
        public decimal? PrestoreMoney { get; set; }
    }

    public class sms_ConsumerStorageLogService : ServiceBase<sms_ConsumerStorageLog>
    {
        /// <summary>Pay states: paid, waiting for payment.</summary>
        public const string Paid = "1011";
        public const string ToPay = "1012";

        /// <summary>The stored-value movements of the consumers with this mobile, newest first.</summary>
        public List<object> GetConsumerStorageLogByMobile(string mobile)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.ID,A.ConsumerID,B.Name,B.Mobile,A.StorageNo,C.StorageName,A.SaleOrderNo,A.PrincipalMoney,A.InterestsMoney,(A.PrincipalMoney+A.InterestsMoney) as PrestoreMoney,A.PayMoney,A.PayStatus,A.platform,A.Remark,A.CreateDate")
                .From("sms_ConsumerStorageLog A inner join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_MoneyStorage C on C.StorageNo=A.StorageNo")
                .AndWhere("B.Mobile", mobile ?? "")
                .OrderBy("A.CreateDate desc,A.ID desc"));
        }

        /// <summary>The withdrawals of the consumers with this mobile, newest first.</summary>
        public List<object> GetWithdrawalStorageList(string mobile)
        {
            return GetConsumerStorageLogByMobile(mobile).Where(r => (string)((dynamic)r).platform == sms_ConsumerPrestoreMapService.Withdrawal).ToList();
        }

        /// <summary>
        /// A technician's recharge, paid to him: the plan (on sale now) credits trueMoney (or the
        /// plan's amount when 0) plus the plan's interest to the consumer's balance, on a paid
        /// sales order YCyymmdd#####. 1 when recorded, 0 when the plan is not on sale.
        /// </summary>
        public int SubmitConsumerStorageLog(string consumerID, string storageNo, string mobile, string tuiJianWorkerID, string taoBaoTradeNo, decimal storageAmount)
        {
            var orderNo = new psi_salesOrderService().StoreKeyWithType("YC", "yymmdd", 5, "psi_salesOrder", "BillNo");
            return Record(consumerID, storageNo, tuiJianWorkerID, taoBaoTradeNo, orderNo, storageAmount, "worker", Paid, "");
        }

        /// <summary>
        /// A recharge to be paid by WeChat on sales order orderNum: recorded waiting for payment
        /// (payStatus), credited only when paid. 1 when recorded, 0 when the plan is not on sale.
        /// </summary>
        public int SubmitMicroConsumerStorageLog(string consumerID, string storageNo, string mobile, string tuiJianWorkerID, string orderNum, decimal storageAmount, string platform, string payStatus, string payType)
        {
            return Record(consumerID, storageNo, tuiJianWorkerID, "", orderNum, storageAmount, platform, payStatus, payType);
        }

        private int Record(string consumerID, string storageNo, string tuiJian, string tradeNo, string orderNo, decimal amount, string platform, string payStatus, string payType)
        {
            if (string.IsNullOrEmpty(consumerID))
                return 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                var plan = db.Sql("select StorageNo,StorageName,PrestoreAmount,InterestsMoney from sms_MoneyStorage where StorageNo=@0 and AuditState=@1 and StartDate<=getdate() and EndDate>=getdate()",
                    storageNo, sms_MoneyStorageService.Audited).QuerySingle<sms_MoneyStorage>();
                if (plan == null)
                    return 0;
                var principal = amount > 0 ? amount : plan.PrestoreAmount ?? 0;
                var interests = plan.InterestsMoney ?? 0;
                var paid = payStatus == Paid;
                var now = DateTime.Now;
                db.Sql("insert into psi_salesOrder (BillNo,ConsumerID,BillDate,PayType,PayMoeny,TotalMoney,IsPay,TaoBaoTradeNo,TuiJianWorkerID,Remark,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11)",
                    orderNo, consumerID, now, payType, principal, principal, paid, tradeNo, tuiJian, plan.StorageName, tuiJian, now).Execute();
                db.Sql("insert into psi_salesOrderGoods (BillNo,Seq,ProductCode,GoodName,Num,UnitPrice,Money) values (@0,@1,@2,@3,@4,@5,@6)",
                    orderNo, 1, plan.StorageNo, plan.StorageName, 1, principal, principal).Execute();
                db.Sql("insert into sms_ConsumerStorageLog (ConsumerID,StorageNo,SaleOrderNo,PrincipalMoney,InterestsMoney,PayMoney,TuiJianID,TaoBaoTradeNo,platform,PayStatus,PayType,Remark,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12)",
                    consumerID, plan.StorageNo, orderNo, principal, interests, principal, tuiJian, tradeNo, platform, payStatus, payType, plan.StorageName, now).Execute();
                if (paid)
                    sms_ConsumerPrestoreMapService.AddBalance(db, consumerID, "", principal + interests);
                db.Commit();
                return 1;
            }
        }
    }
}
