using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web.Hosting;
using System.Xml;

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

        /// <summary>The address of path on the image host (appSettings ImagePath).</summary>
        public static string GetMapPath(string path)
        {
            return GetOtherConfigString("ImagePath") + path;
        }

        /// <summary>Sets (or adds) an appSettings key in the application's config file (web.config when hosted).</summary>
        public static void SetConfig(string key, string value)
        {
            var path = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/web.config") : AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);
            var settings = (XmlElement)doc.SelectSingleNode("/configuration/appSettings");
            if (settings == null)
                settings = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("appSettings"));
            var entry = settings.SelectNodes("add").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("key") == key);
            if (entry == null)
            {
                entry = doc.CreateElement("add");
                entry.SetAttribute("key", key);
                settings.AppendChild(entry);
            }
            entry.SetAttribute("value", value ?? "");
            using (var writer = new XmlTextWriter(path, new UTF8Encoding(false)))
                doc.Save(writer);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
