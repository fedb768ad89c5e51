/*
 * Keeps the error-log table's column names as constants in the nested class _, while
 * app_error_logService adds no members of its own to ServiceBase<app_error_log>.
 */
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>app_error_log</summary>
    public class app_error_log
    {

        /// <summary>Column names.</summary>
        public static class _
        {
            /// <summary>
            /// Each constant's value is its own name spelled the same way, so renaming one changes
            /// the column text it yields.
            /// </summary>
            public const string errortime = "errortime";
            public const string targetpage = "targetpage";
            public const string errormessage = "errormessage";
            public const string stacktrace = "stacktrace";
            public const string errorlevel = "errorlevel";
    }
    }

    /// <summary>Errors the handlers log (table app_error_log).</summary>
    public class app_error_logService : ServiceBase<app_error_log>
    {
    }
}
