using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The WeChat mini program (MerchantNo = its APPID) of an organize (table sys_OrganizeAppSettings).</summary>
    public class sys_OrganizeAppSettingsService : ServiceBase
    {
    }
}
