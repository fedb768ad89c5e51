using System;
using System.Configuration;
using System.Web.Configuration;
using System.Web.Hosting;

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

        /// <summary>Sets (or adds) an appSettings key in the application's config file and rereads it.</summary>
        public static void SetConfig(string key, string value)
        {
            var config = HostingEnvironment.IsHosted
                ? WebConfigurationManager.OpenWebConfiguration("~")
                : ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            if (settings[key] == null)
                settings.Add(key, value);
            else
                settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
