using System;
using Bralera.Core;

namespace Bralera.Models
{

    public class wsi_badReturnService : ServiceBase<wsi_badReturn>
    {
        /// <summary>One page (.rows, .total) of the technician's returns, newest first; from/to the dates and bill numbers containing key when given.</summary>
        public dynamic GetWorkerBackApply(string workerCode, DateTime? startDate, DateTime? endDate, int pageSize, int pageNum, string key)
        {
            var query = ParamQuery.Instance().Select("A.BillNo,A.WorkOrderID,A.AuditState,A.TotalMoney,A.Remark,A.CreateDate")
                .From("wsi_badReturn A").AndWhere("A.WorkerID", workerCode);
            return new wsi_salesOutService().DatedPage(query, "A.", startDate, endDate, key, pageSize, pageNum);
        }
    }
    /// <summary>A return (of bad parts) notice (table wsi_badReturn).</summary>
    public class wsi_badReturn
    {
        public string BillNo { get; set; }
        public string TicketNo { get; set; }
        public string AuditState { get; set; }
        public string WorkerID { get; set; }
        public string Remark { get; set; }
    }
}
