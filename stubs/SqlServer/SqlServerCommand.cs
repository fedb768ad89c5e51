// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Command: rewrites CommandText from T-SQL to MariaDB SQL before each execution, runs it through
// MySqlConnector, and logs what it could not rewrite and what MariaDB rejected.
// A write that MariaDB refuses for '' in a bit/integer column runs once more without strict mode (SQL Server stores 0).
// Parameters are MySqlParameters; markers @p0 and positional @0 both bind as they are.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using MySqlConnector;

namespace Stubs.SqlServer
{
    public sealed class SqlServerCommand : DbCommand
    {
        readonly MySqlCommand inner = new MySqlCommand();
        SqlServerConnection connection;
        SqlServerTransaction transaction;
        string text = "";

        public SqlServerCommand()
        {
        }

        public SqlServerCommand(string commandText, SqlServerConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        // The MariaDB text of the last execution.
        public string RewrittenText
        {
            get { return inner.CommandText; }
        }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                if (value != null && !(value is SqlServerConnection))
                    throw new ArgumentException("The SQL Server stand-in needs a SqlServerConnection.");
                connection = (SqlServerConnection)value;
                inner.Connection = connection == null ? null : connection.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return inner.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = value as SqlServerTransaction;
                inner.Transaction = transaction == null ? null : transaction.Inner;
            }
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
            // The text is rewritten at execution; nothing to prepare.
        }

        public override int ExecuteNonQuery()
        {
            try
            {
                return Run(() => inner.ExecuteNonQuery());
            }
            catch (MySqlException e) when (e.Number == 1366 && e.Message.Contains("value: ''"))
            {
                // SQL Server stores '' in a bit or integer column as 0: run it once more without strict mode
                string mode = (string)Session("SELECT @@SESSION.sql_mode", true);
                Session("SET SESSION sql_mode='" + mode.Replace("STRICT_TRANS_TABLES", "") + "'");
                try { return inner.ExecuteNonQuery(); }
                finally { Session("SET SESSION sql_mode='" + mode + "'"); }
            }
        }

        object Session(string sql, bool scalar = false)
        {
            using (var set = new MySqlCommand(sql, inner.Connection, inner.Transaction))
                return scalar ? set.ExecuteScalar() : set.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteDbDataReader(CommandBehavior.Default))
            {
                while (r.FieldCount == 0 && r.NextResult()) { }
                return r.FieldCount > 0 && r.Read() ? r.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlServerDataReader(Run(() => inner.ExecuteReader(behavior)));
        }

        T Run<T>(Func<T> execute)
        {
            bool ddl;
            string sql = Translate(out ddl);
            inner.CommandText = sql;
            UsDatesToDates();
            try
            {
                var result = execute();
                if (ddl && connection != null) SchemaCache.Invalidate(connection.EffectiveConnectionString);
                return result;
            }
            catch (MySqlException e)
            {
                StandInLog.Write("MariaDB error " + e.Number + ": " + e.Message, text, sql);
                throw;
            }
        }

        // SQL Server reads a 'M/d/yyyy[ time]' string (DateTime.ToShortDateString) as a date; MariaDB does not: pass it as a date.
        static readonly System.Text.RegularExpressions.Regex UsDate = new System.Text.RegularExpressions.Regex(@"^\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2})?( ?[AP]M)?)?$");

        void UsDatesToDates()
        {
            foreach (MySqlParameter p in inner.Parameters)
                if (p.Value is string s && UsDate.IsMatch(s) && DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d))
                    p.Value = d;
        }

        string Translate(out bool ddl)
        {
            ddl = false;
            if (CommandType != CommandType.Text) return text;
            string cs = connection == null ? null : connection.EffectiveConnectionString;
            var rw = new TSqlRewriter(tables => cs == null ? null : SchemaCache.Get(cs, tables), ParamValue);
            string sql;
            try
            {
                sql = rw.Rewrite(text);
            }
            catch (Exception e)
            {
                StandInLog.Write("rewriter failed: " + e, text, null);
                return text;
            }
            ddl = rw.IsDdl;
            if (rw.Problems.Count > 0) StandInLog.Write(string.Join("; ", rw.Problems.Distinct()), text, sql);
            return sql;
        }

        // Value of the parameter a marker such as @p0 or @0 refers to.
        object ParamValue(string marker)
        {
            string bare = marker.TrimStart('@', '?');
            foreach (MySqlParameter p in inner.Parameters)
            {
                string name = (p.ParameterName ?? "").TrimStart('@', '?');
                if (string.Equals(name, bare, StringComparison.OrdinalIgnoreCase)) return p.Value;
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
