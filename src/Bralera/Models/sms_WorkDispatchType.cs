using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which workers take which orders (table sms_WorkDispatchType).</summary>
    public class sms_WorkDispatchTypeService : ServiceBase
    {
        /// <summary>The workers in use at the service point, with the number of open orders each holds.</summary>
        public List<dynamic> GetWorkerListByServicePoint(string workOrderId, string servicePoint)
        {
            return new sms_workerService().GetDynamicList(ParamQuery.Instance()
                .Select("A.WorkerCode,A.WorkerName,A.WorkerNo,(select count(*) from sms_WorkOrder B where B.WorkerID=A.WorkerCode and B.Status in ('613','614','731')) as OrderCount")
                .From("sms_worker A").AndWhere("A.OrganizeName", servicePoint).AndWhere("A.UseStatus", 1).OrderBy("A.WorkerName"));
        }
    }
}
