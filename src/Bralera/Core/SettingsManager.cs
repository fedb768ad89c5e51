using System.IO;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace Bralera.Core
{
    /// <summary>Reads and saves the site settings file (XML).</summary>
    public static class SettingsManager
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SiteSettings));
        private static SiteSettings cached;

        public static string FilePath
        {
            get
            {
                return HostingEnvironment.IsHosted
                    ? HostingEnvironment.MapPath("~/config/SiteSettings.config")
                    : Path.Combine(Path.GetDirectoryName(typeof(SettingsManager).Assembly.Location), "config", "SiteSettings.config");
            }
        }

        /// <summary>The settings, read afresh.</summary>
        public static SiteSettings GetMasterSettings()
        {
            return GetMasterSettings(false);
        }

        /// <summary>The settings; with useCache the copy read last time, if any.</summary>
        public static SiteSettings GetMasterSettings(bool useCache)
        {
            if (useCache && cached != null)
                return cached;
            if (!File.Exists(FilePath))
                return cached = new SiteSettings();
            using (var stream = File.OpenRead(FilePath))
                return cached = (SiteSettings)Serializer.Deserialize(stream);
        }

        /// <summary>Writes the settings to the file (all of them: start from GetMasterSettings) and keeps them as the cached copy.</summary>
        public static void Save(SiteSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var temp = FilePath + ".tmp";
            using (var stream = File.Create(temp))
                Serializer.Serialize(stream, settings);
            File.Copy(temp, FilePath, true);
            File.Delete(temp);
            cached = settings;
        }
    }
}
