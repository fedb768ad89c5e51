using System;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>
    /// A pre-deposit (stored-value) plan (table sms_MoneyStorage): the consumer pays PrestoreAmount
    /// and gets InterestsMoney on top; offered while audited and between StartDate and EndDate,
    /// by the organize in Organize (empty: by everyone).
    /// </summary>
    public class sms_MoneyStorage
    {
        public string StorageNo { get; set; }
        public string StorageName { get; set; }
        public decimal? PrestoreAmount { get; set; }
        public decimal? InterestsMoney { get; set; }
        public string AuditState { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Organize { get; set; }
    }

    public class sms_MoneyStorageService : ServiceBase<sms_MoneyStorage>
    {
        /// <summary>The audit state of a plan that may be sold.</summary>
        public const string Audited = "已审核";

        /// <summary>
        /// The plans on sale now (audited, within their dates) with TotalMoney = PrestoreAmount +
        /// InterestsMoney; only those of the organize when one is given, else all.
        /// </summary>
        public List<dynamic> GetMoneyStorageByWorkerCode(string organize)
        {
            var query = ParamQuery.Instance()
                .Select("B.StorageNo,B.StorageName,B.PrestoreAmount,B.InterestsMoney,(B.PrestoreAmount+B.InterestsMoney) as TotalMoney,B.StartDate,B.EndDate,B.Organize")
                .From("sms_MoneyStorage B")
                .AndWhere("B.AuditState", Audited)
                .AndWhere("", "B.StartDate<=getdate() and B.EndDate>=getdate()", Cp.SQL)
                .OrderBy("B.StorageNo");
            if (!string.IsNullOrEmpty(organize))
                query.AndWhere("B.Organize", organize);
            return GetDynamicList(query);
        }

        /// <summary>The plans sold on a work order, with the amounts they were sold at.</summary>
        public List<dynamic> GetWorkOrderSaleMoneyStorage(string workOrderID)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.ID,A.WorkOrderID,A.StorageNo,B.StorageName,A.PrestoreAmount,A.InterestsMoney,(A.PrestoreAmount+A.InterestsMoney) as TotalMoney,A.CreateDate")
                .From("sms_WorkOrderMoneyStorage A left join sms_MoneyStorage B on B.StorageNo=A.StorageNo")
                .AndWhere("A.WorkOrderID", workOrderID)
                .OrderBy("A.ID"));
        }

        /// <summary>As above; each call reads on a context of its own, so db is not needed.</summary>
        public List<dynamic> GetWorkOrderSaleMoneyStorage(string workOrderID, IDbContext db)
        {
            return GetWorkOrderSaleMoneyStorage(workOrderID);
        }

        /// <summary>
        /// The stored-value balance (AmountLess, with ConsumerID and Mobile) of the consumer with
        /// this mobile, summed over his organizes or only the given organize's; null when he has none.
        /// InterestsAmount is the interest kept apart, AllowWithdrawalDate when it may be withdrawn.
        /// </summary>
        public dynamic GetAmountLess(string mobile, string organize)
        {
            var query = ParamQuery.Instance()
                .Select("B.ConsumerID,B.Mobile,sum(A.AmountLess) as AmountLess,sum(A.InterestsAmount) as InterestsAmount,max(A.AllowWithdrawalDate) as AllowWithdrawalDate")
                .From("sms_ConsumerPrestoreMap A inner join sms_Consumer B on B.ConsumerID=A.ConsumerID")
                .AndWhere("B.Mobile", mobile ?? "")
                .GroupBy("B.ConsumerID,B.Mobile");
            if (!string.IsNullOrEmpty(organize))
                query.AndWhere("A.Organize", organize);
            return GetDynamic(query);
        }
    }
}
