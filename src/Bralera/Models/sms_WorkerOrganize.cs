using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician's contract with a service point (table sms_WorkerOrganize).</summary>
    public class sms_WorkerOrganizeService : ServiceBase
    {
    }
}
