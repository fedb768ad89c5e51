// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Column types of the live database (information_schema.columns), cached per connection string.
// The rewriter needs them for string '+', integer '/', CONVERT styles and date arithmetic.
using System;
using System.Collections.Generic;
using MySqlConnector;

namespace Stubs.SqlServer
{
    internal enum ColKind { Unknown, String, Int, Number, DateTime, Other }

    internal sealed class SchemaInfo
    {
        public readonly Dictionary<string, Dictionary<string, ColKind>> Tables =
            new Dictionary<string, Dictionary<string, ColKind>>(StringComparer.OrdinalIgnoreCase);
        // Kind of a column name over all tables; Unknown when the tables disagree.
        public readonly Dictionary<string, ColKind> ByColumn = new Dictionary<string, ColKind>(StringComparer.OrdinalIgnoreCase);
        public DateTime LoadedAt;

        public ColKind Lookup(string table, string column)
        {
            Dictionary<string, ColKind> cols;
            ColKind k;
            if (table != null && Tables.TryGetValue(table, out cols))
                return cols.TryGetValue(column, out k) ? k : ColKind.Unknown;
            return ByColumn.TryGetValue(column, out k) ? k : ColKind.Unknown;
        }

        public static ColKind KindOf(string dataType)
        {
            switch (dataType.ToLowerInvariant())
            {
                case "char": case "varchar": case "tinytext": case "text": case "mediumtext": case "longtext":
                case "enum": case "set": case "json":
                    return ColKind.String;
                case "tinyint": case "smallint": case "mediumint": case "int": case "integer": case "bigint": case "bit":
                    return ColKind.Int;
                case "decimal": case "numeric": case "float": case "double": case "real":
                    return ColKind.Number;
                case "datetime": case "date": case "timestamp":
                    return ColKind.DateTime;
                default:
                    return ColKind.Other;
            }
        }
    }

    internal static class SchemaCache
    {
        static readonly object Gate = new object();
        static readonly Dictionary<string, SchemaInfo> Cache = new Dictionary<string, SchemaInfo>();

        // Returns the cached schema, loading it when missing, empty, or (at most every 10 s)
        // when a table the statement names is not in it.
        public static SchemaInfo Get(string connectionString, ICollection<string> tables)
        {
            SchemaInfo s;
            lock (Gate) Cache.TryGetValue(connectionString, out s);
            bool stale = s == null || s.Tables.Count == 0;
            if (!stale && tables != null && (DateTime.UtcNow - s.LoadedAt).TotalSeconds > 10)
            {
                foreach (var t in tables)
                    if (!s.Tables.ContainsKey(t)) { stale = true; break; }
            }
            if (!stale) return s;
            try
            {
                s = Load(connectionString);
                lock (Gate) Cache[connectionString] = s;
            }
            catch (Exception e)
            {
                StandInLog.Write("schema lookup failed: " + e.Message, null, null);
            }
            return s;
        }

        public static void Invalidate(string connectionString)
        {
            lock (Gate) Cache.Remove(connectionString);
        }

        static SchemaInfo Load(string connectionString)
        {
            var s = new SchemaInfo { LoadedAt = DateTime.UtcNow };
            using (var c = new MySqlConnection(connectionString))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()";
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            string table = r.GetString(0), column = r.GetString(1);
                            var kind = SchemaInfo.KindOf(r.GetString(2));
                            Dictionary<string, ColKind> cols;
                            if (!s.Tables.TryGetValue(table, out cols))
                                s.Tables[table] = cols = new Dictionary<string, ColKind>(StringComparer.OrdinalIgnoreCase);
                            cols[column] = kind;
                            ColKind seen;
                            if (!s.ByColumn.TryGetValue(column, out seen)) s.ByColumn[column] = kind;
                            else if (seen != kind) s.ByColumn[column] = ColKind.Unknown;
                        }
                    }
                }
            }
            return s;
        }
    }
}
