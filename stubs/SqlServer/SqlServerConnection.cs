// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Connection: takes a MySqlConnector connection string, lets BRALERA_DB_HOST / _PORT / _NAME /
// _USER / _PASSWORD override its parts, adds the options that keep SQL Server's behaviour,
// and on open sets sql_mode NO_BACKSLASH_ESCAPES and the machine's UTC offset as time_zone.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MySqlConnector;

namespace Stubs.SqlServer
{
    public sealed class SqlServerConnection : DbConnection
    {
        readonly MySqlConnection inner = new MySqlConnection();
        string given = "";

        public SqlServerConnection()
        {
            inner.StateChange += (s, e) => OnStateChange(e);
        }

        public SqlServerConnection(string connectionString) : this()
        {
            ConnectionString = connectionString;
        }

        internal MySqlConnection Inner
        {
            get { return inner; }
        }

        internal string EffectiveConnectionString { get; private set; }

        public override string ConnectionString
        {
            // Gives back the text as it was set, while the connection actually uses
            // EffectiveConnectionString, so the host, port or database in use can differ from what
            // this shows; SqlConnection uses the string it was given.
            get { return given; }
            set
            {
                given = value ?? "";
                EffectiveConnectionString = Effective(given);
                inner.ConnectionString = EffectiveConnectionString;
            }
        }

        // The connection string MySqlConnector gets.
        internal static string Effective(string given)
        {
            var b = new MySqlConnectionStringBuilder(given);
            string v;
            if (Env("BRALERA_DB_HOST", out v)) b.Server = v;
            if (Env("BRALERA_DB_PORT", out v)) b.Port = uint.Parse(v, CultureInfo.InvariantCulture);
            if (Env("BRALERA_DB_NAME", out v)) b.Database = v;
            if (Env("BRALERA_DB_USER", out v)) b.UserID = v;
            if (Env("BRALERA_DB_PASSWORD", out v)) b.Password = v;
            b.GuidFormat = MySqlGuidFormat.None;       // CHAR(36) columns stay strings
            b.AllowZeroDateTime = false;                // DATETIME stays DateTime, not MySqlDateTime
            b.ConvertZeroDateTime = true;               // 0000-00-00 reads as DateTime.MinValue
            b.TreatTinyAsBoolean = true;                // TINYINT(1) (SQL Server bit) reads as bool
            b.NoBackslashEscapes = true;                // matches the session's NO_BACKSLASH_ESCAPES
            b.UseAffectedRows = false;                  // UPDATE counts matched rows, as SQL Server does
            b.IgnoreCommandTransaction = true;
            if (!HasKey(given, "sslmode")) b.SslMode = MySqlSslMode.None;
            if (!HasKey(given, "characterset", "charset")) b.CharacterSet = "utf8mb4";
            return b.ConnectionString;
        }

        static bool Env(string name, out string value)
        {
            value = Environment.GetEnvironmentVariable(name);
            return !string.IsNullOrEmpty(value);
        }

        static bool HasKey(string connectionString, params string[] names)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
            foreach (string key in b.Keys)
            {
                string k = key.Replace(" ", "").Replace("-", "").Replace("_", "").ToLowerInvariant();
                if (Array.IndexOf(names, k) >= 0) return true;
            }
            return false;
        }

        public override string Database
        {
            get { return inner.Database; }
        }

        public override string DataSource
        {
            get { return inner.DataSource; }
        }

        /// <summary>
        /// Gives the MariaDB server's version, not a SQL Server version number as SqlConnection
        /// does, so code that compares it with SQL Server versions sees other values.
        /// </summary>
        public override string ServerVersion
        {
            get { return inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return inner.State; }
        }

        public override int ConnectionTimeout
        {
            get { return inner.ConnectionTimeout; }
        }

        protected override DbProviderFactory DbProviderFactory
        {
            get { return SqlServerFactory.Instance; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            inner.Open();
            try
            {
                using (var cmd = inner.CreateCommand())
                {
                    // SqlConnection.Open runs no statement; this one also sets sql_mode and
                    // time_zone, and if that fails it closes the connection and rethrows.
                    cmd.CommandText = "SET SESSION sql_mode = CONCAT_WS(',', NULLIF(@@sql_mode, ''), 'NO_BACKSLASH_ESCAPES'), time_zone = '" + LocalOffset() + "'";
                    cmd.ExecuteNonQuery();
                }
            }
            catch
            {
                inner.Close();
                throw;
            }
        }

        // The machine's current UTC offset as '+hh:mm', so NOW() agrees with DateTime.Now.
        static string LocalOffset()
        {
            var off = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            return (off < TimeSpan.Zero ? "-" : "+") + off.Duration().ToString(@"hh\:mm", CultureInfo.InvariantCulture);
        }

        public override void Close()
        {
            inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // SqlClient's default isolation level is READ COMMITTED.
            if (isolationLevel == IsolationLevel.Unspecified) isolationLevel = IsolationLevel.ReadCommitted;
            return new SqlServerTransaction(this, inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand { Connection = this };
        }

        /// <summary>
        /// These collections come from MySqlConnector, so their names and columns are MariaDB's,
        /// not SqlConnection's.
        /// </summary>
        public override DataTable GetSchema()
        {
            return inner.GetSchema();
        }

        public override DataTable GetSchema(string collectionName)
        {
            return inner.GetSchema(collectionName);
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return inner.GetSchema(collectionName, restrictionValues);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
