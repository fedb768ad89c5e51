// Stand-in for the Kingdee ERP attachment service (KingdeeData.FileService): answers the URL of
// an attachment of the bill known in Files: registered by a test or listed in
// stubs/data/kingdee-files.txt (EntryFile).
using System.Collections.Generic;
using Stubs;

namespace KingdeeData
{
    public class FileService
    {
        /// <summary>Attachments by "billNo/fileId": their download URL.</summary>
        public static readonly Dictionary<string, string> Files = new Dictionary<string, string>();

        /// <summary>A line: bill number, file id, URL.</summary>
        static readonly EntryFile<string> FileList = new EntryFile<string>("kingdee-files.txt", 3, f =>
        {
            Files[f[0] + "/" + f[1]] = f[2];
            return f[0] + "/" + f[1];
        }, key => Files.Remove(key));

        /// <summary>The URL the attachment was stored at; "" when the ERP has no such file.</summary>
        public string Download(string billNo, string fileId)
        {
            lock (Files)
            {
                FileList.Refresh();
                return Files.TryGetValue(billNo + "/" + fileId, out var url) ? url : "";
            }
        }
    }
}
