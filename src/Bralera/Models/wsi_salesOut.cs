using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A sales-out (material issue) order (table wsi_salesOut).</summary>
    public class wsi_salesOut
    {
        public string BillNo { get; set; }
        public DateTime? BillDate { get; set; }
        public string WorkerID { get; set; }
        public string NetPointCode { get; set; }
        public decimal? TotalMoney { get; set; }
        public string Status { get; set; }
        public string AuditState { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
        public string Remark { get; set; }
        public int? Fid { get; set; }
        public string FOrderNo { get; set; }
    }

    public class wsi_salesOutService : ServiceBase<wsi_salesOut>
    {
    }
}
