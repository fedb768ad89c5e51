using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician's saved signatures (table sms_WorkerSign).</summary>
    public class sms_WorkerSignService : ServiceBase
    {
    }
}
