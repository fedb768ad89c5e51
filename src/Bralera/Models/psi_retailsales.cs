/*
 * Builds the step-by-step history of a stock bill for display. GetAllProcess picks the bill's
 * table from type and reads that bill's row. It then adds a submit step, plus an audit step once
 * the bill has an audit date. Only "instock" applications go on to a shipping step and a receiving
 * step, found through the transfer documents linked to the application.
 */
using Bralera.Core;
using System;
using System.Collections.Generic;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>
    /// A retail (mall) order (table psi_retailsales; its lines are psi_retailsalesGoods rows with
    /// the same BillNo), paid to the merchant of its organize.
    /// </summary>
    public class psi_retailsales
    {
        public string BillNo { get; set; }
        public string ConsumerID { get; set; }
        public string Organize { get; set; }
        public decimal? PayMoeny { get; set; }
        public string PayStatus { get; set; }
        public string Warehouse { get; set; }
        public string AuditState { get; set; }
    }

    public class psi_retailsalesService : ServiceBase<psi_retailsales>
    {
        /// <summary>
        /// The steps of a stock bill so far, oldest first: "instock" an application (applied,
        /// audited, shipped, received), "sales" a retail sale, "pickup" a pickup, "backstock" a
        /// return (each created, audited).
        /// </summary>
        public List<ProcessModel> GetAllProcess(string billNo, string type)
        {
            var list = new List<ProcessModel>();
            using (var db = Db.Context())
            {
                // Any type other than "instock", "sales" or "pickup" reads psi_recycling, so an
                // unknown type is treated as a return.
                var table = type == "instock" ? "psi_transfersapply" : type == "sales" ? "psi_retailsales" : type == "pickup" ? "psi_pickup" : "psi_recycling";
                // Aliasing the creator column as Person lets one query serve all four tables.
                var person = type == "instock" ? "TransfersapplyPerson" : "CreatePerson";
                var bill = db.Sql("select " + person + " as Person,CreateDate,AuditState,AuditReason,AuditPerson,AuditDate from " + table + " where BillNo=@0", billNo).QuerySingle();
                // An unknown bill yields an empty list, not null.
                if (bill == null)
                    return list;
                // The submit step is always shown as "passed", whatever the bill's audit state.
                list.Add(new ProcessModel { Title = "提交", State = "passed", Person = bill.Person, Date = bill.CreateDate });
                // A bill still waiting for audit has no AuditDate and stops at the single submit
                // step.
                if (bill.AuditDate != null)
                    list.Add(new ProcessModel { Title = "审核", State = bill.AuditState, Person = bill.AuditPerson, Remark = bill.AuditReason, Date = bill.AuditDate });
                if (type != "instock")
                    return list;
                // Shipping is a transfer-out whose SourceBillNo is this application, counted only
                // once it is audited.
                var sent = db.Sql("select AuditState,AuditPerson,AuditDate,LogisticsCompany,LogisticsBillNo from psi_transferOut where SourceBillNo=@0 and AuditDate is not null order by AuditDate", billNo).QuerySingle();
                if (sent != null)
                    list.Add(new ProcessModel { Title = "发货", State = sent.AuditState, Person = sent.AuditPerson, Remark = sent.LogisticsCompany + " " + sent.LogisticsBillNo, Date = sent.AuditDate });
                // Receiving is reached through two links: psi_transfer.SourceBillNo is the
                // transfer-out's BillNo, and that transfer-out's SourceBillNo is this application.
                var received = db.Sql("select A.ApproveState,A.ApprovePerson,A.ApproveReason,A.ApproveDate from psi_transfer A inner join psi_transferOut B on B.BillNo=A.SourceBillNo where B.SourceBillNo=@0 and A.ApproveDate is not null order by A.ApproveDate", billNo).QuerySingle();
                if (received != null)
                    list.Add(new ProcessModel { Title = "收货", State = received.ApproveState, Person = received.ApprovePerson, Remark = received.ApproveReason, Date = received.ApproveDate });
            }
            return list;
        }
    }
}
