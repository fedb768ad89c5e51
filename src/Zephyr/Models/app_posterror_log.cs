/*
 * Holds one logged exchange with another system (its request, its answer and any error) and writes
 * it as one row. logDB copies each of the eight properties to the column of the same name.
 */
using System;
using Bralera.Core;

namespace Zephyr.Models
{
    /// <summary>A request from or to a partner system with its answer or error (table app_posterror_log).</summary>
    public class app_posterror_log
    {
        public string targetpage { get; set; }
        public string Request { get; set; }
        public DateTime? RequestDate { get; set; }
        public string Response { get; set; }
        public DateTime? ResponseDate { get; set; }
        public DateTime? errortime { get; set; }
        public string errormessage { get; set; }
        public string stacktrace { get; set; }
    }

    public class app_posterror_logService : ServiceBase<app_posterror_log>
    {
        /// <summary>
        /// The method is static, so callers need no service instance; it builds one for each call.
        /// A failing insert is not caught here and reaches the caller.
        /// </summary>
        public static void logDB(app_posterror_log log)
        {
            new app_posterror_logService().Insert(ParamInsert.Instance()
                .Column("targetpage", log.targetpage)
                .Column("Request", log.Request)
                .Column("RequestDate", log.RequestDate)
                .Column("Response", log.Response)
                .Column("ResponseDate", log.ResponseDate)
                .Column("errortime", log.errortime)
                .Column("errormessage", log.errormessage)
                .Column("stacktrace", log.stacktrace));
        }
    }
}
