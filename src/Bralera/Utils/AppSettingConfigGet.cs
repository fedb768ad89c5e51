using System.Configuration;

namespace Bralera.Utils
{
    /// <summary>The WeChat merchant settings of the site (appSettings), per organization where it has its own.</summary>
    public class AppSettingConfigGet
    {
        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        /// <summary>The merchant (app) id of WeChat Pay.</summary>
        public static string WxSupplyID => Setting("WxSupplyID");
        /// <summary>The merchant key of WeChat Pay.</summary>
        public static string WxSupplyKey => Setting("WxSupplyKey");

        public string OrganizeCode { get; private set; }

        /// <summary>The settings as seen by an organization (its code).</summary>
        public static AppSettingConfigGet GetInstance(dynamic organizeCode)
        {
            return new AppSettingConfigGet { OrganizeCode = (string)organizeCode };
        }

        /// <summary>Where WeChat Pay reports a payment.</summary>
        public static string GetCallBackUrl()
        {
            return Setting("WxPayCallBackUrl");
        }
    }
}
