using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Models
{
    /// <summary>Work orders with their consumer's town (view view_WorkOrder).</summary>
    public class view_WorkOrderService : ServiceBase
    {
        /// <summary>
        /// The organize's orders it handed out to service points of other areas (transferred,
        /// foreign pick-up) that no point has taken yet.
        /// </summary>
        public int GetForeignDistributeOrderCount(string workerCode, string organizeCode)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("ReceivePoint", organizeCode)
                .AndWhere("Status", WorkOrder_Enums.Status.ApplyForServiceSuccess)
                .AndWhere("IsDistribution_CSM", "1")
                .AndWhere("DistributionType", 0)
                .AndWhere("DistributionStatus", WorkOrder_Enums.AllotOrderMethp.ForeignOrder));
        }
    }
}
