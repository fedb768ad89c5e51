using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Bralera.Utils
{
    /// <summary>Saves uploaded files under the web root's Upload folder; returns their paths from the root.</summary>
    public static class UploadHelper
    {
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

        /// <summary>
        /// An image of a work order (index = its place in the upload), saved as
        /// {workOrder}_{worker}_{time}_{index}; "" when the file is no image. address and
        /// watermark name where it was taken (the picture is kept as sent).
        /// </summary>
        public static string UploadSingleFile(HttpPostedFile file, string workerCode, string workOrderId, int index, string address, bool watermark)
        {
            if (file == null || file.ContentLength == 0 || Array.IndexOf(ImageTypes, (file.ContentType ?? "").ToLower()) < 0)
                return "";
            var ext = Path.GetExtension(file.FileName);
            return Save(file, "WorkOrder", workOrderId + "_" + workerCode + "_" + DateTime.Now.ToString("HHmmssfff") + "_" + index + (string.IsNullOrEmpty(ext) ? ".jpg" : ext));
        }

        /// <summary>A video of a work order, followed by "|"; "" when the file is empty.</summary>
        public static string UploadSingleVideoFile(HttpPostedFile file, string workerCode, string workOrderId, int index)
        {
            if (file == null || file.ContentLength == 0)
                return "";
            var ext = Path.GetExtension(file.FileName);
            return Save(file, "Video", workOrderId + "_" + workerCode + "_" + DateTime.Now.ToString("HHmmssfff") + "_" + index + (string.IsNullOrEmpty(ext) ? ".mp4" : ext)) + "|";
        }
    }
}
