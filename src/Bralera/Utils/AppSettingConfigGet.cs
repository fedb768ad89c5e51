namespace Bralera.Utils
{
    /// <summary>The WeChat Pay settings from appSettings.</summary>
    public static class AppSettingConfigGet
    {
        /// <summary>The merchant (mch_id) payments go to.</summary>
        public static string WxSupplyID => ZConfig.GetConfigString("WxSupplyID");

        /// <summary>The merchant's API key that signs pay packages.</summary>
        public static string WxSupplyKey => ZConfig.GetConfigString("WxSupplyKey");

        /// <summary>Where WeChat Pay posts its payment notices.</summary>
        public static string GetCallBackUrl()
        {
            return ZConfig.GetConfigString("CallBackUrl");
        }
    }
}
