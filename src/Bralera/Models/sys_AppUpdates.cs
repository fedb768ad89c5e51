using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A released version of an app (table sys_AppUpdates): version Version1.Version2.Version3.</summary>
    public class sys_AppUpdates
    {
        public int ID { get; set; }
        public string AppID { get; set; }
        public int Version1 { get; set; }
        public int Version2 { get; set; }
        public int Version3 { get; set; }
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public string UpdateContent { get; set; }
        public bool? IsForce { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sys_AppUpdatesService : ServiceBase<sys_AppUpdates>
    {
        /// <summary>The newest release of the app that is newer than the version given; null when the
        /// app is up to date.</summary>
        public sys_AppUpdates GetUpdateModel(int version1, int version2, int version3, string appId)
        {
            return GetModel(ParamQuery.Instance().Select("top 1 *")
                .AndWhere("AppID", appId)
                .AndWhere("", "Version1>" + version1 + " or (Version1=" + version1 + " and (Version2>" + version2
                    + " or (Version2=" + version2 + " and Version3>" + version3 + ")))", Cp.SQL)
                .OrderBy("Version1 desc,Version2 desc,Version3 desc"));
        }
    }
}
