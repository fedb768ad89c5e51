using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Rows of table sms_WorkerSettlementStandard.</summary>
    public class sms_WorkerSettlementStandardService : ServiceBase
    {
    }
}
