using System.Configuration;

namespace Bralera.Utils
{
    /// <summary>The WeChat Pay merchant settings (web.config appSettings).</summary>
    public class AppSettingConfigGet
    {
        /// <summary>The merchant number (mch_id) payments go to.</summary>
        public static string WxSupplyID => ConfigurationManager.AppSettings["WxSupplyID"] ?? "";

        /// <summary>The merchant's signing key.</summary>
        public static string WxSupplyKey => ConfigurationManager.AppSettings["WxSupplyKey"] ?? "";

        /// <summary>The agents' mini program (appSettings AgentWxAppID/AgentWxAppSecret).</summary>
        public static string WxAgentAppId => ConfigurationManager.AppSettings["AgentWxAppID"] ?? "";
        public static string WxAgentAppSecret => ConfigurationManager.AppSettings["AgentWxAppSecret"] ?? "";

        /// <summary>The address WeChat Pay notifies of a payment.</summary>
        public static string GetCallBackUrl()
        {
            return ConfigurationManager.AppSettings["WxPayCallBackUrl"] ?? "";
        }
        /// <summary>The service shop (H5) where a technician's recommendation link leads.</summary>
        public static string ServiceShopUrl => ZConfig.GetConfigString("ServiceShopUrl");
        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        public string OrganizeCode { get; private set; }

        /// <summary>The settings as seen by an organization (its code).</summary>
        public static AppSettingConfigGet GetInstance(dynamic organizeCode)
        {
            return new AppSettingConfigGet { OrganizeCode = (string)organizeCode };
        }
    }
}
