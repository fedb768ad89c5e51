// Stand-in for the Kingdee ERP attachment service (KingdeeData.FileService): answers the URL of
// an attachment registered in Files for the bill (none by default) and records each download asked.
using System.Collections.Generic;

namespace KingdeeData
{
    public class FileService
    {
        /// <summary>Attachments by "billNo/fileId": their download URL.</summary>
        public static readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        public static readonly List<string> Downloads = new List<string>();

        /// <summary>The URL the attachment was stored at; "" when the ERP has no such file.</summary>
        public string Download(string billNo, string fileId)
        {
            var key = billNo + "/" + fileId;
            lock (Downloads)
                Downloads.Add(key);
            return Files.TryGetValue(key, out var url) ? url : "";
        }
    }
}
