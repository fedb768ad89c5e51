// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Appends every statement it could not fully rewrite, or that MariaDB rejected, to a log file:
// env BRALERA_SQL_LOG, else <temp dir>/sqlserver-standin.log.
using System;
using System.IO;
using System.Text;

namespace Stubs.SqlServer
{
    internal static class StandInLog
    {
        static readonly object Gate = new object();
        static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

        public static string Path
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("BRALERA_SQL_LOG");
                return string.IsNullOrEmpty(p) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sqlserver-standin.log") : p;
            }
        }

        public static void Write(string problem, string tsql, string rewritten)
        {
            try
            {
                var sb = new StringBuilder();
                sb.Append("-- ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append("  ").Append(problem.Replace("\n", " ")).AppendLine();
                if (tsql != null) sb.Append("T-SQL:   ").AppendLine(tsql);
                if (rewritten != null && rewritten != tsql) sb.Append("MariaDB: ").AppendLine(rewritten);
                sb.AppendLine();
                lock (Gate)
                {
                    var path = Path;
                    if (!File.Exists(path))
                        File.AppendAllText(path, "-- Log of the SQL Server stand-in (Stubs.SqlServer): T-SQL rewritten for MariaDB through MySqlConnector.\n-- Each entry: what it could not rewrite or what MariaDB rejected, the T-SQL, and the SQL sent.\n\n", Utf8NoBom);
                    File.AppendAllText(path, sb.ToString(), Utf8NoBom);
                }
            }
            catch
            {
                // Logging must never break a query.
            }
        }
    }
}
