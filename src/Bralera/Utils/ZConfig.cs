using System.Configuration;

namespace Bralera.Utils
{
    /// <summary>Settings from web.config's appSettings.</summary>
    public static class ZConfig
    {
        public static string GetConfigString(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        /// <summary>Addresses and paths of other systems (image hosts, partners), also kept in appSettings.</summary>
        public static string GetOtherConfigString(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
