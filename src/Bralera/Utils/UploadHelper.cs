using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Bralera.Utils
{
    /// <summary>Saves uploaded files and generated images under the web root's UploadImg folder.</summary>
    public static class UploadHelper
    {
        /// <summary>The physical path of a path under the web root (the application folder outside a host).</summary>
        private static string Physical(string relative)
        {
            var root = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/") : AppDomain.CurrentDomain.BaseDirectory;
            var full = Path.GetFullPath(Path.Combine(root, relative.TrimStart('/')));
            var uploads = Path.GetFullPath(Path.Combine(root, "UploadImg")) + Path.DirectorySeparatorChar;
            if (!full.StartsWith(uploads, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid upload path.", nameof(relative));
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return full;
        }

        private static string SaveImage(Image image, string relative)
        {
            image.Save(Physical(relative), ImageFormat.Jpeg);
            return relative;
        }

        /// <summary>Saves a service point's referral code; answers its path under the web root (no leading slash).</summary>
        public static string MicroServicePointImage(string organizeCode, string organizeLevel, Image image)
        {
            return SaveImage(image, "UploadImg/ServicePoint/" + organizeCode + "/code_" + organizeLevel + ".jpg");
        }

        /// <summary>Saves a technician's share code; answers its site path ("/UploadImg/…").</summary>
        public static string MicroSoftQRImage(string organizeCode, string workerCode, Image image)
        {
            return SaveImage(image, "/UploadImg/MicroSoftQR/" + organizeCode + "/" + workerCode + ".jpg");
        }

        /// <summary>
        /// Saves an uploaded file as /UploadImg/Worker/{folder}/{time}_{index}{ext}; an image gets the
        /// time and the address written on it when waterMark is set. Answers the site path, or "" for an empty file.
        /// </summary>
        public static string UploadSingleFile(HttpPostedFile file, string folder, string time, int index, string address, bool waterMark)
        {
            if (file == null || file.ContentLength == 0)
                return "";
            var ext = Path.GetExtension(file.FileName);
            var relative = "/UploadImg/Worker/" + folder + "/" + time + "_" + index + (string.IsNullOrEmpty(ext) ? ".jpg" : ext.ToLowerInvariant());
            if (!waterMark)
            {
                file.SaveAs(Physical(relative));
                return relative;
            }
            using (var image = Image.FromStream(file.InputStream))
            using (var bitmap = new Bitmap(image))
            {
                using (var g = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(bitmap.Width / 40, 10)))
                    g.DrawString(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + address, font, Brushes.White, 10, bitmap.Height - font.Height * 2);
                return SaveImage(bitmap, relative);
            }
        }
    }
}
