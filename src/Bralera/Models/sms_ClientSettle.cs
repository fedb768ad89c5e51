using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The client's settlement of a work order (table sms_ClientSettle).</summary>
    public class sms_ClientSettleService : ServiceBase
    {
        /// <summary>Saves the settlement (msg: its JSON) of the order, replacing an earlier one; the rows written.</summary>
        public int UpdateClientSettle(string workOrderId, string workerCode, string msg)
        {
            var rows = Update(ParamUpdate.Instance().Column("SettleJson", msg).Column("UpdatePerson", workerCode).Column("UpdateDate", DateTime.Now).AndWhere("WorkOrderID", workOrderId));
            return rows > 0 ? rows : Insert(ParamInsert.Instance().Column("WorkOrderID", workOrderId).Column("SettleJson", msg)
                .Column("UpdatePerson", workerCode).Column("UpdateDate", DateTime.Now));
        }
    }
}
