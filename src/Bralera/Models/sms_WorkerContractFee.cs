using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The service-fee pre-deposit plans a technician can pay (table sms_WorkerContractFee).</summary>
    public class sms_WorkerContractFeeService : ServiceBase
    {
    }
}
