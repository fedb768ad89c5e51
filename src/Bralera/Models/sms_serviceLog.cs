using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The history of every work order (table sms_serviceLog).</summary>
    public class sms_serviceLogService : ServiceBase
    {
    }
}
