using Bralera.Core;

namespace Bralera.Models
{

    public class sys_OrganizeAppSettingsService : ServiceBase<sys_OrganizeAppSettings>
    {
    }
    /// <summary>An organize's WeChat app: MerchantNo (the APPID), MerchantSecretKey, Organize (table sys_OrganizeAppSettings).</summary>
    public class sys_OrganizeAppSettings
    {
        public string MerchantNo { get; set; }
        public string Organize { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string MerchantNo = "MerchantNo";
        }
    }
}
