using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace Bralera.Utils
{
    /// <summary>Saves uploaded files and generated images under the web root's Upload folder.</summary>
    public static class UploadHelper
    {
        /// <summary>Saves a mini-program code made for a mobile; its URL (ImagePath + /Upload/MicroCode/Worker/&lt;mobile&gt;.png).</summary>
        public static string MicroUserMobileImageWorker(string mobile, Image img)
        {
            var relative = "/Upload/MicroCode/Worker/" + Safe(mobile) + ".png";
            img.Save(FullPath(relative), ImageFormat.Png);
            return ZConfig.GetOtherConfigString("ImagePath") + relative;
        }

        /// <summary>Saves a mini-program code made for a consumer (his mobile or ConsumerID); its URL (ImagePath + /Upload/MicroCode/User/&lt;name&gt;.png).</summary>
        public static string MicroUserMobileImage(string name, Image img)
        {
            var relative = "/Upload/MicroCode/User/" + Safe(name) + ".png";
            img.Save(FullPath(relative), ImageFormat.Png);
            return ZConfig.GetOtherConfigString("ImagePath") + relative;
        }

        /// <summary>
        /// Saves the index-th photo of a work order, with the address and time written on it when
        /// watermark is set; its path under the web root, "" for an empty file.
        /// </summary>
        public static string UploadSingleFile(HttpPostedFile file, string mobile, string workOrderId, int index, string address, bool watermark)
        {
            if (file == null || file.ContentLength == 0)
                return "";
            var relative = Name("/Upload/WorkOrder/" + Safe(mobile) + "/", workOrderId, index, file.FileName, ".jpg");
            if (!watermark || string.IsNullOrEmpty(address))
            {
                file.SaveAs(FullPath(relative));
                return relative;
            }
            using (var image = new Bitmap(Image.FromStream(file.InputStream)))
            using (var g = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(12, image.Width / 40)))
            {
                g.DrawString(address + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), font, Brushes.White, 10, image.Height - 2 * font.Height);
                image.Save(FullPath(relative), ImageFormat.Jpeg);
            }
            return relative;
        }

        /// <summary>Saves the index-th video of a technician; its path under the web root followed by "|", "" for an empty file.</summary>
        public static string UploadSingleVideoFile(HttpPostedFile file, string organizeCode, string workerCode, int index)
        {
            if (file == null || file.ContentLength == 0)
                return "";
            var relative = Name("/Upload/Video/" + Safe(organizeCode) + "/", workerCode, index, file.FileName, ".mp4");
            file.SaveAs(FullPath(relative));
            return relative + "|";
        }

        private static string Name(string folder, string owner, int index, string fileName, string defaultExtension)
        {
            var extension = Path.GetExtension(fileName ?? "");
            if (!Regex.IsMatch(extension, @"^\.[A-Za-z0-9]{1,5}$"))
                extension = defaultExtension;
            return folder + Safe(owner) + "_" + index + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension.ToLower();
        }

        /// <summary>A name part that cannot leave its folder.</summary>
        internal static string Safe(string part)
        {
            return Regex.Replace(part ?? "", "[^0-9A-Za-z_-]", "_");
        }

        internal static string FullPath(string relative)
        {
            var path = HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath("~" + relative)
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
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
        private static readonly string[] ImageTypes = { "image/jpeg", "image/jpg", "image/pjpeg", "image/png", "image/x-png", "image/gif", "image/bmp" };

        private static string Save(HttpPostedFile file, string folder, string name)
        {
            var relative = "Upload/" + folder + "/" + DateTime.Now.ToString("yyyyMMdd") + "/";
            var root = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/") : AppDomain.CurrentDomain.BaseDirectory;
            var dir = Path.Combine(root, relative);
            Directory.CreateDirectory(dir);
            file.SaveAs(Path.Combine(dir, name));
            return relative + name;
        }
    }
}
