using System.Collections.Generic;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Repair reports consumers file in the WeChat mini program (table sms_WXRepair): the point serving it (ServicePoint) and the one that passed it on (RecommendOrganize).</summary>
    public class sms_WXRepairService : ServiceBase
    {
        private List<object> Page(ParamQuery query, string keywords, string status, int pageIndex, int pageSize, ref int totalCount, ref int pageCount, ref int currIndex)
        {
            if (!string.IsNullOrEmpty(status))
                query.AndWhere("Status", status);
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("", "%" + keywords + "%", w => "(RepairID like " + w.Param() + " or ConsumerName like " + w.Param() + " or Mobile like " + w.Param() + " or Address like " + w.Param() + ")");
            var page = GetDynamicListWithPaging(query.Paging(pageIndex, pageSize).OrderBy("CreateDate desc"));
            totalCount = page.total;
            pageCount = pageSize > 0 ? (totalCount + pageSize - 1) / pageSize : 0;
            currIndex = pageIndex < 1 ? 1 : pageIndex;
            return ((List<dynamic>)page.rows).Cast<object>().ToList();
        }

        /// <summary>One page of the reports the service point serves (newest first), with Status and keywords (id, name, mobile, address) when given.</summary>
        public List<object> GetUserWXReportServiceList(string keywords, string organizeCode, int pageIndex, int pageSize, ref int totalCount, ref int pageCount, ref int currIndex, string status, string workerCode)
        {
            var query = ParamQuery.Instance().Select("*").AndWhere("ServicePoint", organizeCode);
            if (!string.IsNullOrEmpty(workerCode))
                query.AndWhere("WorkerCode", workerCode);
            return Page(query, keywords, status, pageIndex, pageSize, ref totalCount, ref pageCount, ref currIndex);
        }

        /// <summary>One page of the reports the service point passed on to other points, as GetUserWXReportServiceList.</summary>
        public List<object> GetForeignUserWXReportServiceList(string keywords, string organizeCode, int pageIndex, int pageSize, ref int totalCount, ref int pageCount, ref int currIndex, string status, string workerCode)
        {
            var query = ParamQuery.Instance().Select("*").AndWhere("RecommendOrganize", organizeCode).AndWhere("ServicePoint", organizeCode, Cp.NotEqual);
            if (!string.IsNullOrEmpty(workerCode))
                query.AndWhere("WorkerCode", workerCode);
            return Page(query, keywords, status, pageIndex, pageSize, ref totalCount, ref pageCount, ref currIndex);
        }
    }
}
