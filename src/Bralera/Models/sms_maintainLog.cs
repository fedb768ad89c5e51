using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The operation log of a service point (table sms_maintainLog).</summary>
    public class sms_maintainLogService : ServiceBase
    {
    }
}
