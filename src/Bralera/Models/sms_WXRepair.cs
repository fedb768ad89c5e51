using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Repair requests consumers make in WeChat (table sms_WXRepair).</summary>
    public class sms_WXRepairService : ServiceBase
    {
        /// <summary>One page of the organization's requests (status, keywords on name/phone/number); records: how many there are.</summary>
        public List<object> GetWXReportServiceList(string keywords, string organizeCode, int pageNum, int pageSize, sys_user user, ref int records, string status)
        {
            var query = ParamQuery.Instance().Select("A.*,B.Name,B.Mobile").From("sms_WXRepair A left join sms_Consumer B on A.ConsumerID=B.ConsumerID")
                .OrderBy("A.ID desc").Paging(pageNum, pageSize);
            if (!string.IsNullOrEmpty(organizeCode))
                query.AndWhere("A.OrganizeCode", organizeCode, Cp.StartWith);
            if (!string.IsNullOrEmpty(status))
                query.AndWhere("A.Status", status);
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("", "(B.Name like @k or B.Mobile like @k or A.BillNo like @k)", (System.Func<WhereData, string>)(w => ((string)w.Value).Replace("@k", w.Param("%" + keywords + "%"))));
            var page = GetDynamicListWithPaging(query);
            records = page.total;
            return ((List<dynamic>)page.rows).ConvertAll(r => (object)r);
        }
    }
}
