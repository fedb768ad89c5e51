using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A dealer's application for stock from the warehouse above his (table psi_transfersapply):
    /// Warehouse applies, OutWarehouse gives; AuditState wait, passed, reject or cancel.
    /// </summary>
    public class psi_transfersapply
    {
        public string BillNo { get; set; }
        public string ApplyType { get; set; }
        public string Warehouse { get; set; }
        public string OutWarehouse { get; set; }
        public string Organize { get; set; }
        public string OrganizeName { get; set; }
        public string FrontOrganize { get; set; }
        public string TransfersapplyPerson { get; set; }
        public decimal? TotalMoney { get; set; }
        public string AuditState { get; set; }
        public string AuditReason { get; set; }
        public string AuditPerson { get; set; }
        public DateTime? AuditDate { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class psi_transfersapplyService : ServiceBase<psi_transfersapply>
    {
    }
}
