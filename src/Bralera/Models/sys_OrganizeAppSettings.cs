using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The mini program (MerchantNo = its APPID) each organize runs (table sys_OrganizeAppSettings).</summary>
    public class sys_OrganizeAppSettingsService : ServiceBase
    {
    }
}
