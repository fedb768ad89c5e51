/*
 * Opens one connection per instance, only when the first command runs, and turns each SQL call
 * into a parameterised DbCommand. The builder factories pass this context to InsertBuilder,
 * SqlBuilder and SelectBuilder, which call back into Execute, Query or Scalar. Every command the
 * instance runs shares the connection and any open transaction. UseTransaction must therefore be
 * set before the first command that should join it, and Commit or Rollback ends that transaction.
 * Dispose releases both.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Bralera.Data
{
    /// <summary>
    /// Opens the connection named in web.config through the provider its providerName names,
    /// runs T-SQL with every value passed as a parameter (@p0, @p1, … or the caller's @0, @1, …).
    /// </summary>
    public class DbContext : IDbContext
    {
        /// <summary>
        /// Serves both as the parameterless default and as the fallback when a requested name is
        /// not in the config.
        /// </summary>
        public const string DefaultConnectionName = "Bralera";

        private readonly DbConnection connection;
        private DbTransaction transaction;
        private bool useTransaction;

        public DbContext() : this(DefaultConnectionName)
        {
        }

        public DbContext(string connectionName)
        {
            // A missing name falls back to the default entry, and construction fails only when
            // that is missing too; for example, new DbContext("Reports") with no Reports entry
            // uses the Bralera connection.
            var settings = ConfigurationManager.ConnectionStrings[connectionName]
                ?? ConfigurationManager.ConnectionStrings[DefaultConnectionName];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named " + connectionName);
            // An empty providerName means SqlClient; the connection is created here but not
            // opened.
            connection = Factory(string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
        }

        /// <summary>
        /// The provider registered under this name in the config's system.data section (read from the
        /// section itself: Mono lets its built-in registrations win over the config's), else the framework's.
        /// </summary>
        private static DbProviderFactory Factory(string invariantName)
        {
            if (ConfigurationManager.GetSection("system.data") is DataSet section && section.Tables.Contains("DbProviderFactories"))
            {
                foreach (DataRow row in section.Tables["DbProviderFactories"].Rows)
                {
                    // Invariant names match regardless of case, and the first matching row wins.
                    if (string.Equals(row["InvariantName"] as string, invariantName, StringComparison.OrdinalIgnoreCase))
                        return DbProviderFactories.GetFactory(row);
                }
            }
            return DbProviderFactories.GetFactory(invariantName);
        }

        /// <summary>
        /// Only records the flag; the transaction itself starts inside Command on the next
        /// statement. Turning the flag off later does not detach a transaction that is already
        /// open, so later commands still join it until Commit or Rollback.
        /// </summary>
        public IDbContext UseTransaction(bool useTransaction)
        {
            this.useTransaction = useTransaction;
            return this;
        }

        public void Commit()
        {
            // Does nothing when no transaction is open; clearing the field lets the next command
            // start a fresh transaction while the flag is still set.
            if (transaction != null)
            {
                transaction.Commit();
                transaction = null;
            }
        }

        public void Rollback()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        public InsertBuilder Insert(string table)
        {
            return new InsertBuilder(this, table);
        }

        /// <summary>An insert of the model's properties (AutoMap) or of the columns given.</summary>
        public InsertBuilder Insert<T>(string table, T model)
        {
            return new InsertBuilder(this, table, model);
        }

        public SqlBuilder Sql(string sql, params object[] parameters)
        {
            return new SqlBuilder(this, sql, parameters);
        }

        private DbCommand Command(string sql, IList<object> parameters, string prefix = "@p")
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
            if (useTransaction && transaction == null)
                transaction = connection.BeginTransaction();
            var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = transaction;
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    var p = cmd.CreateParameter();
                    // Names follow position: prefix "@p" with two values gives @p0 and @p1, and
                    // the builders' "@" gives @0 and @1, which the SQL text must reference.
                    p.ParameterName = prefix + i;
                    // A Json.NET JValue is unwrapped to its underlying CLR value, and null becomes
                    // DBNull so that it is sent as SQL NULL.
                    var value = parameters[i] is Newtonsoft.Json.Linq.JValue json ? json.Value : parameters[i];
                    p.Value = value ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        public int Execute(string sql, IList<object> parameters, string prefix = "@p")
        {
            using (var cmd = Command(sql, parameters, prefix))
                return cmd.ExecuteNonQuery();
        }

        public object Scalar(string sql, IList<object> parameters, string prefix = "@p")
        {
            using (var cmd = Command(sql, parameters, prefix))
            {
                var value = cmd.ExecuteScalar();
                // Both a DBNull value and an empty result reach the caller as null.
                return value == DBNull.Value ? null : value;
            }
        }

        public List<Dictionary<string, object>> Query(string sql, IList<object> parameters, string prefix = "@p")
        {
            var rows = new List<Dictionary<string, object>>();
            using (var cmd = Command(sql, parameters, prefix))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Case-insensitive keys let callers and RowMapper find columns regardless of
                    // case; when two columns share a name, the later one overwrites the earlier.
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var value = reader.GetValue(i);
                        row[reader.GetName(i)] = value == DBNull.Value ? null : value;
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public void Dispose()
        {
            // An open transaction is disposed without a Commit, and then the connection is
            // disposed along with the context.
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
            connection.Dispose();
        }

        /// <summary>An insert of the model's properties (columns chosen by AutoMap).</summary>
        public InsertBuilder Insert(string table, object model)
        {
            return new InsertBuilder(this, table, model);
        }

        public SelectBuilder Select<T>(string fields)
        {
            return new SelectBuilder(this, fields);
        }
    }
}
