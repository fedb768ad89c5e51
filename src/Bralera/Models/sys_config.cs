using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A system setting (table sys_config), e.g. IsOpenIntegral "true".</summary>
    public class sys_config
    {
        public string SettingCode { get; set; }
        public string SettingValue { get; set; }
    }

    public class sys_configService : ServiceBase<sys_config>
    {
    }
}
