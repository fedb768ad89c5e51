namespace Bralera.Utils
{
    /// <summary>Addresses of the business's own web front ends (appSettings).</summary>
    public class AppSettingConfigGet
    {
        /// <summary>The service shop (H5) where a technician's recommendation link leads.</summary>
        public static string ServiceShopUrl => ZConfig.GetConfigString("ServiceShopUrl");
    }
}
