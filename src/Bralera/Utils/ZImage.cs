using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Bralera.Utils
{
    /// <summary>Images sent as text.</summary>
    public static class ZImage
    {
        /// <summary>
        /// Saves a base64 image (a data URL or the bare base64) as a PNG named name under
        /// Upload/Sign (under Upload/&lt;folder&gt; when given); its path under the web root, no leading slash.
        /// </summary>
        public static string Base64StrToImage(string base64, string folder, string name)
        {
            var comma = base64.IndexOf(',');
            var bytes = Convert.FromBase64String(comma >= 0 ? base64.Substring(comma + 1) : base64);
            var relative = "Upload/" + (string.IsNullOrEmpty(folder) ? "Sign" : UploadHelper.Safe(folder)) + "/" + UploadHelper.Safe(name) + ".png";
            using (var stream = new MemoryStream(bytes))
            using (var image = Image.FromStream(stream))
                image.Save(UploadHelper.FullPath("/" + relative), ImageFormat.Png);
            return relative;
        }
    }
}
