using System;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>
    /// A technician's payment of his service fee (table sms_WorkerContractFeePayList): FeeID, the
    /// amount asked (OldPayAmount), what is left to pay (PayMoney), the plan (StorageNo), points
    /// used; PayStatus 1012 = unpaid, 1013 = paid.
    /// </summary>
    public class sms_WorkerContractFeePayList
    {
        public string FeeID { get; set; }
        public string WorkerCode { get; set; }
        public string OrganizeCode { get; set; }
        public string StorageNo { get; set; }
        public decimal? PayMoney { get; set; }
        public string PayStatus { get; set; }
        public string Remark { get; set; }
    }

    public class sms_WorkerContractFeePayListService : ServiceBase<sms_WorkerContractFeePayList>
    {
        public const string Unpaid = "1012";
        public const string Paid = "1013";
        /// <summary>Points worth one yuan.</summary>
        public const int PointsPerYuan = 100;

        private static void Add(IDbContext db, string feeId, string organizeCode, string workOrderId, string ruleNo, string workerCode, string openId,
            decimal amount, decimal payMoney, int points, string workerType, string payStatus, string remark)
        {
            db.Sql("insert into sms_WorkerContractFeePayList (FeeID,OrganizeCode,WorkOrderID,StorageNo,WorkerCode,OpenID,OldPayAmount,PayMoney,IntegralNum,WorkerType,PayStatus,Remark,CreateDate,PayDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13)",
                feeId, organizeCode, workOrderId, ruleNo, workerCode, openId, amount, payMoney, points, workerType, payStatus, remark, DateTime.Now,
                payStatus == Paid ? (object)DateTime.Now : null).Execute();
        }

        /// <summary>
        /// Places the pre-deposit order feeId of the plan ruleNo for the service point: the amount is
        /// reduced by the plan's AmountReduced when it reaches FullAmount. The amount left to pay;
        /// -1 when the plan is unknown or not enabled (nothing written).
        /// </summary>
        public decimal SubmitWorkerContractFeePay(string organizeCode, string workOrderId, string ruleNo, string workerCode, string openId, string feeId,
            decimal amount, string workerType, string payStatus, string remark)
        {
            var payMoney = amount;
            var name = remark;
            if (!string.IsNullOrEmpty(ruleNo))
            {
                var rule = new sms_WorkerContractFeeService().GetDynamic(ParamQuery.Instance().Select("RuleName,FullAmount,AmountReduced").AndWhere("RuleNo", ruleNo).AndWhere("IsEnable", 1));
                if (rule == null)
                    return -1;
                if (amount >= (decimal)(rule.FullAmount ?? 0m))
                    payMoney = amount - (decimal)(rule.AmountReduced ?? 0m);
                name = string.IsNullOrEmpty(remark) ? (string)rule.RuleName : remark;
            }
            payMoney = Math.Max(payMoney, 0);
            using (var db = Db.Context())
                Add(db, feeId, organizeCode, workOrderId, ruleNo, workerCode, openId, amount, payMoney, 0, workerType, payStatus, name);
            return payMoney;
        }

        /// <summary>
        /// Places the fee order feeId of a technician, paying points (worth pointsMoney) first: the
        /// points leave his account (with a history line) and an order they pay whole is paid at
        /// once. 1 when placed, 0 when he has fewer points than that (nothing written).
        /// </summary>
        public decimal SubmitWorkerWorkOrderFeePay(string organizeCode, int points, decimal pointsMoney, string ruleNo, string workerCode, string workOrderId,
            string feeId, decimal amount, string workerType, string payStatus, string remark)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var balance = db.Sql("select WorkerPoints from sms_worker where WorkerCode=@0", workerCode).QuerySingle<decimal?>() ?? 0;
                if (points < 0 || points > balance)
                    return 0;
                var payMoney = Math.Max(amount - pointsMoney, 0);
                Add(db, feeId, organizeCode, workOrderId, ruleNo, workerCode, "", amount, payMoney, points, workerType, payMoney == 0 ? Paid : payStatus, remark);
                if (points > 0)
                {
                    db.Sql("update sms_worker set WorkerPoints=@0 where WorkerCode=@1", balance - points, workerCode).Execute();
                    db.Sql("insert into sms_ConsumerIntegralHistory (ClientMobile,InAcc,Type,NowIntegral,DoJiFen,Description,Intime,DeleteFlag,Calculate) values (@0,@0,3,@1,@2,@3,@4,0,0)",
                        workerCode, balance - points, -points, "服务费抵扣:" + feeId, DateTime.Now).Execute();
                }
                db.Commit();
                return 1;
            }
        }

        /// <summary>
        /// Marks an unpaid order paid (WeChat Pay's notice, or an order of 0): the payer's openid and
        /// the time are kept, and the membership it pays for (worker, service point) is marked paid and
        /// runs one more year from its end (or from now when already over).
        /// </summary>
        public void PayNotify(string feeId, string openId)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var order = db.Sql("select WorkerCode,OrganizeCode from sms_WorkerContractFeePayList where FeeID=@0 and PayStatus=@1", feeId, Unpaid).QuerySingle();
                if (order == null)
                    return;
                db.Sql("update sms_WorkerContractFeePayList set PayStatus=@0,PayDate=@1,OpenID=@2 where FeeID=@3", Paid, DateTime.Now, openId, feeId).Execute();
                var end = db.Sql("select ServiceEndTime from sms_WorkerOrganize where WorkerCode=@0 and OrganizeCode=@1 and IsDeleted=0", (string)order.WorkerCode, (string)order.OrganizeCode).QuerySingle<DateTime?>();
                var from = end == null || end < DateTime.Now ? DateTime.Now : end.Value;
                db.Sql("update sms_WorkerOrganize set IsPay=1,ServiceEndTime=@0 where WorkerCode=@1 and OrganizeCode=@2 and IsDeleted=0", from.AddYears(1), (string)order.WorkerCode, (string)order.OrganizeCode).Execute();
                db.Commit();
            }
        }
    }
}
