using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Repair reports consumers file through WeChat (table sms_WXRepair; ServiceStatus "0" = new).</summary>
    public class sms_WXRepairService : ServiceBase
    {
    }
}
