using System;
using System.Text.RegularExpressions;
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

        /// <summary>The text without the characters that would break SQL, HTML or JSON (quotes, brackets, separators).</summary>
        public static string FilterSpecial(string text)
        {
            return string.IsNullOrEmpty(text) ? text : Regex.Replace(text, @"['""<>;&\\%\[\]{}|]", "").Trim();
        }

        /// <summary>Writes one row to app_error_log (as BaseHandler.logDB does).</summary>
        public static void logDB(string targetpage, string errorMsg, string stackTrace, string level)
        {
            BaseHandler.logDB(targetpage, errorMsg, stackTrace, level);
        }
    }
}
