using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The WeChat mini programs (app id and secret) of the organizes (table sys_OrganizeAppSettings).</summary>
    public class sys_OrganizeAppSettingsService : ServiceBase
    {
    }
}
