using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The materials used on work orders (table sms_WorkOrderMaterials; BillNo = the work order).</summary>
    public class sms_WorkOrderMaterialsService : ServiceBase
    {
        /// <summary>Takes a material off a work order: the lines removed.</summary>
        public int DelMaterial(string workOrderId, string materialCode)
        {
            return Delete(ParamDelete.Instance().AndWhere("BillNo", workOrderId).AndWhere("GoodNo", materialCode));
        }
    }
}
