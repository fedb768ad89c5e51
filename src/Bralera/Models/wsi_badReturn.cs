using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A return (of bad parts) notice (table wsi_badReturn).</summary>
    public class wsi_badReturn
    {
        public string BillNo { get; set; }
        public string TicketNo { get; set; }
        public string AuditState { get; set; }
        public string WorkerID { get; set; }
        public string Remark { get; set; }
    }

    public class wsi_badReturnService : ServiceBase<wsi_badReturn>
    {
    }
}
