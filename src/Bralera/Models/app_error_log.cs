using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A logged error or request (table app_error_log).</summary>
    public class app_error_log
    {
        /// <summary>Column names.</summary>
        public static class _
        {
            public const string errortime = "errortime";
            public const string errorlevel = "errorlevel";
            public const string errormessage = "errormessage";
            public const string targetpage = "targetpage";
        }
    }

    /// <summary>Errors the handlers log (table app_error_log).</summary>
    public class app_error_logService : ServiceBase
    {
    }
}
