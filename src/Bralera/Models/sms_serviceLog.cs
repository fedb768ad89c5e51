using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The history of every work order (table sms_serviceLog).</summary>
    public class sms_serviceLogService : ServiceBase
    {
        /// <summary>The history of the work order, newest first, with the text of each status.</summary>
        public List<object> GetWorkOrderService(string workOrderId)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.ID,A.WorkOrderID,A.Remark,A.ServiceStatus,B.Text as ServiceStatusName,A.OperaterCode,A.OperateOrgnaize,A.OperateType,A.OperateDate")
                .From("sms_serviceLog A left join sys_code B on A.ServiceStatus=B.Code")
                .AndWhere("A.WorkOrderID", workOrderId)
                .OrderBy("A.OperateDate desc,A.ID desc"));
        }
    }
}
