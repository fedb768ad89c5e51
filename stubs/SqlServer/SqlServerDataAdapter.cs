// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Data adapter over the stand-in's commands (Fill runs SelectCommand through the rewriter).
using System.Data.Common;

namespace Stubs.SqlServer
{
    public sealed class SqlServerDataAdapter : DbDataAdapter
    {
        public SqlServerDataAdapter()
        {
        }

        public SqlServerDataAdapter(SqlServerCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
