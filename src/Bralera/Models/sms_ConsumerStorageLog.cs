using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Movements of consumers' pre-deposit balances (table sms_ConsumerStorageLog); Type 1351 pays a work order (SaleOrderNo) from the balance.</summary>
    public class sms_ConsumerStorageLog
    {
        public string SaleOrderNo { get; set; }
        public string Type { get; set; }
        public decimal? PrestoreMoney { get; set; }
    }

    public class sms_ConsumerStorageLogService : ServiceBase<sms_ConsumerStorageLog>
    {
    }
}
