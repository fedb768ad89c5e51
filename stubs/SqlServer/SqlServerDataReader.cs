// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Data reader that keeps SQL Server's result types where the code depends on them:
// BIGINT (COUNT(*), LAST_INSERT_ID()) and DECIMAL with scale 0 (SUM over integers)
// come back as Int32 when the value fits. TINYINT(1) stays bool (TreatTinyAsBoolean).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MySqlConnector;

namespace Stubs.SqlServer
{
    public sealed class SqlServerDataReader : DbDataReader
    {
        readonly MySqlDataReader inner;
        bool[] toInt = new bool[0];

        internal SqlServerDataReader(MySqlDataReader inner)
        {
            this.inner = inner;
            MapColumns();
        }

        /// <summary>
        /// A DECIMAL column with scale 0 is narrowed too, so a DECIMAL(18,0) value comes back as
        /// Int32 here, where SqlDataReader returns Decimal.
        /// </summary>
        void MapColumns()
        {
            int n = inner.IsClosed ? 0 : inner.FieldCount;
            toInt = new bool[n];
            DataTable schema = null;
            for (int i = 0; i < n; i++)
            {
                var t = inner.GetFieldType(i);
                if (t == typeof(long) || t == typeof(ulong) || t == typeof(uint))
                    toInt[i] = true;
                else if (t == typeof(decimal))
                {
                    if (schema == null) schema = inner.GetSchemaTable();
                    toInt[i] = schema != null && i < schema.Rows.Count && !(schema.Rows[i]["NumericScale"] is DBNull)
                               && System.Convert.ToInt32(schema.Rows[i]["NumericScale"], CultureInfo.InvariantCulture) == 0;
                }
            }
        }

        static object Narrow(object v)
        {
            if (v is long)
            {
                long l = (long)v;
                if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
            }
            else if (v is ulong)
            {
                ulong u = (ulong)v;
                if (u <= int.MaxValue) return (int)u;
            }
            else if (v is uint)
            {
                uint u = (uint)v;
                if (u <= int.MaxValue) return (int)u;
            }
            else if (v is decimal)
            {
                decimal d = (decimal)v;
                if (d == decimal.Truncate(d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
            }
            return v;
        }

        public override object GetValue(int ordinal)
        {
            var v = inner.GetValue(ordinal);
            return ordinal < toInt.Length && toInt[ordinal] ? Narrow(v) : v;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        /// <summary>
        /// Reports Int32 for a narrowed column even for rows where GetValue returns the long or
        /// decimal because the value, such as 3000000000, does not fit; SqlDataReader reports the
        /// column's own type.
        /// </summary>
        public override Type GetFieldType(int ordinal)
        {
            return ordinal < toInt.Length && toInt[ordinal] ? typeof(int) : inner.GetFieldType(ordinal);
        }

        public override T GetFieldValue<T>(int ordinal)
        {
            if (ordinal < toInt.Length && toInt[ordinal] && !inner.IsDBNull(ordinal))
            {
                var v = GetValue(ordinal);
                if (v is T) return (T)v;
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)System.Convert.ChangeType(v, target, CultureInfo.InvariantCulture);
            }
            return inner.GetFieldValue<T>(ordinal);
        }

        public override int GetInt32(int ordinal)
        {
            return toInt[ordinal] ? System.Convert.ToInt32(inner.GetValue(ordinal), CultureInfo.InvariantCulture) : inner.GetInt32(ordinal);
        }

        /// <summary>
        /// For a narrowed column this converts the value, where SqlDataReader's GetInt64 on an int
        /// column throws InvalidCastException; GetDecimal below converts likewise.
        /// </summary>
        public override long GetInt64(int ordinal)
        {
            return toInt[ordinal] ? System.Convert.ToInt64(inner.GetValue(ordinal), CultureInfo.InvariantCulture) : inner.GetInt64(ordinal);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return toInt[ordinal] ? System.Convert.ToDecimal(inner.GetValue(ordinal), CultureInfo.InvariantCulture) : inner.GetDecimal(ordinal);
        }

        public override DataTable GetSchemaTable()
        {
            var t = inner.GetSchemaTable();
            if (t == null || !t.Columns.Contains("DataType")) return t;
            var col = t.Columns["DataType"];
            col.ReadOnly = false;
            for (int i = 0; i < toInt.Length && i < t.Rows.Count; i++)
                if (toInt[i]) t.Rows[i][col] = typeof(int);
            return t;
        }

        public override bool NextResult()
        {
            bool more = inner.NextResult();
            MapColumns();
            return more;
        }

        public override bool Read() { return inner.Read(); }
        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override int VisibleFieldCount { get { return inner.VisibleFieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        /// <summary>
        /// Gives MariaDB's type name, which for a narrowed column such as BIGINT does not match the
        /// Int32 from GetFieldType.
        /// </summary>
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override void Close() { inner.Close(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
