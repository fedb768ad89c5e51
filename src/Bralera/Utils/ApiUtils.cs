using System;
using System.Drawing;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Web.WebAPI.API;

namespace Bralera.Utils
{
    /// <summary>Small helpers the handlers share.</summary>
    public static class ApiUtils
    {
        public static string GetGUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>Writes one row to app_error_log (as BaseHandler.logDB does).</summary>
        public static void logDB(string targetpage, string errorMsg, string stackTrace, string level)
        {
            BaseHandler.logDB(targetpage, errorMsg, stackTrace, level);
        }
    
        private static readonly Random Rnd = new Random();

        private static string Pick(string alphabet, int length)
        {
            lock (Rnd)
                return new string(Enumerable.Range(0, Math.Max(length, 0)).Select(_ => alphabet[Rnd.Next(alphabet.Length)]).ToArray());
        }

        /// <summary>A random code of digits (SMS verify codes); sleep waits a moment first.</summary>
        public static string Str_char(int length, bool sleep)
        {
            if (sleep)
                System.Threading.Thread.Sleep(1);
            return Pick("0123456789", length);
        }

        /// <summary>A random string (nonces): letters and digits, or digits only when type is 0; with symbols when useSymbols.</summary>
        public static string RandomString(int length, bool useSymbols, int type)
        {
            var alphabet = type == 0 ? "0123456789" : "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return Pick(useSymbols ? alphabet + "!@#$%^&*" : alphabet, length);
        }

        /// <summary>The caller's IP address, or "" outside a request.</summary>
        public static string GetClientIp()
        {
            var request = HttpContext.Current?.Request;
            return request == null ? "" : (request.ServerVariables?["HTTP_X_FORWARDED_FOR"] ?? request.UserHostAddress ?? "");
        }

        /// <summary>The numeric id of the organize with this code: its own when it exists, else the next free one.</summary>
        public static int GetOrganizeID(string organizeCode, string organizeName)
        {
            using (var db = Db.Context())
            {
                var own = db.Sql("select OrganizeID from sys_organize where OrganizeCode=@0", organizeCode).QuerySingle<int?>();
                return own ?? (db.Sql("select max(OrganizeID) from sys_organize").QuerySingle<int?>() ?? 0) + 1;
            }
        }

        /// <summary>"a,b" as the SQL list 'a','b' (for Cp.In); quotes doubled, empty items left out.</summary>
        public static string StringToDeleteSQLNoBrace(string list)
        {
            return string.Join(",", (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(s => "'" + s.Replace("'", "''") + "'"));
        }

        /// <summary>The image file scaled to width × height.</summary>
        public static Image ReduceImage(string path, int width, int height)
        {
            using (var source = Image.FromFile(path))
                return new Bitmap(source, width, height);
        }
    }
}
