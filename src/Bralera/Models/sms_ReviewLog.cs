using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The review history of maintenance records (table sms_ReviewLog).</summary>
    public class sms_ReviewLogService : ServiceBase
    {
    }
}
