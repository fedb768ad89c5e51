using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Follow-ups of devices due for maintenance (table sms_ReviewLog).</summary>
    public class sms_ReviewLogService : ServiceBase
    {
    }
}
