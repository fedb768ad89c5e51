using System;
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
    }
}
