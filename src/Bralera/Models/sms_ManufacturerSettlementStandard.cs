using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>What the factory pays for a work order (table sms_ManufacturerSettlementStandard).</summary>
    public class sms_ManufacturerSettlementStandardService : ServiceBase
    {
        /// <summary>The factory settlement row of an install order (once); db: the caller's unit of work, if any.</summary>
        public void InsertManufacturerSettlementStandardInstall(object db, string workOrderId)
        {
            if (GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkOrderID", workOrderId)) > 0)
                return;
            Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("SettleType", "Install").Column("CreateDate", DateTime.Now));
        }
    }
}
