using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician's return of materials to the warehouse (table wsi_badReturn, lines in wsi_badReturnGoods).</summary>
    public class wsi_badReturnService : ServiceBase
    {
        /// <summary>One page (.rows, .total) of the technician's returns, newest first; from/to the dates and bill numbers containing key when given.</summary>
        public dynamic GetWorkerBackApply(string workerCode, DateTime? startDate, DateTime? endDate, int pageSize, int pageNum, string key)
        {
            var query = ParamQuery.Instance().Select("A.BillNo,A.WorkOrderID,A.AuditState,A.TotalMoney,A.Remark,A.CreateDate")
                .From("wsi_badReturn A").AndWhere("A.WorkerID", workerCode);
            return new wsi_salesOutService().DatedPage(query, "A.", startDate, endDate, key, pageSize, pageNum);
        }
    }
}
