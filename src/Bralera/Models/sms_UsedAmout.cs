using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>How much of a technician's credit for materials is taken up.</summary>
    public class sms_UsedAmoutService : ServiceBase
    {
        /// <summary>
        /// limited: his credit limit (MoneyLimited of his warehouse; -1 when none is set, 0 meaning
        /// no limit); stock: the value of the new parts he holds (normal stock at unit price).
        /// </summary>
        public dynamic GetLessMoneyLimited(string workerCode)
        {
            var limit = new sys_warehouseService().GetField<decimal?>(ParamQuery.Instance().Select("MoneyLimited").AndWhere("WarehouseCode", workerCode));
            var stock = new view_warehouseStockService().GetField<decimal?>(ParamQuery.Instance().Select("sum(NormalNum*UnitPrice)").AndWhere("WorkerCode", workerCode));
            return new { limited = limit > 0 ? limit.Value : -1m, stock = Math.Round(stock ?? 0, 2) };
        }
    }
}
