// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Registered in web.config under <system.data><DbProviderFactories>:
//   <add name="SQL Server stand-in" invariant="Stubs.SqlServer" description="T-SQL on MariaDB"
//        type="Stubs.SqlServer.SqlServerFactory, Stubs"/>
// Mono 6.8 always resolves the invariant "System.Data.SqlClient" to its built-in SqlClientFactory,
// whatever the config says; RegisterAsSqlClient() makes that name resolve to this factory.
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using MySqlConnector;

namespace Stubs.SqlServer
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        SqlServerFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new SqlServerConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new MySqlParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new MySqlConnectionStringBuilder();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlServerDataAdapter();
        }

        // Makes DbProviderFactories.GetFactory("System.Data.SqlClient") return this factory
        // (patches the provider table that Mono builds from its built-ins and the config).
        public static bool RegisterAsSqlClient()
        {
            try
            {
                var m = typeof(DbProviderFactories).GetMethod("GetProviderTable", BindingFlags.Static | BindingFlags.NonPublic);
                var table = m == null ? null : m.Invoke(null, null) as DataTable;
                if (table == null || !table.Columns.Contains("InvariantName") || !table.Columns.Contains("AssemblyQualifiedName"))
                    return false;
                var col = table.Columns["AssemblyQualifiedName"];
                col.ReadOnly = false;
                bool done = false;
                foreach (DataRow row in table.Rows)
                {
                    if ((row["InvariantName"] as string) != "System.Data.SqlClient") continue;
                    row[col] = typeof(SqlServerFactory).AssemblyQualifiedName;
                    done = true;
                }
                return done && DbProviderFactories.GetFactory("System.Data.SqlClient") is SqlServerFactory;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool CanCreateDataSourceEnumerator
        {
            get { return false; }
        }
    }
}
