using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Bralera.Core.Enum;
using Bralera.Data;

namespace Bralera.Core
{
    /// <summary>
    /// What every xxxService can do on its table (the class name without "Service"), with the
    /// query builders. Each call runs on a context of its own.
    /// </summary>
    public class ServiceBase
    {
        protected virtual string TableName
        {
            get
            {
                var name = GetType().Name;
                return name.EndsWith("Service") ? name.Substring(0, name.Length - "Service".Length) : name;
            }
        }

        protected List<Dictionary<string, object>> Rows(ParamQuery query)
        {
            var parameters = new List<object>();
            var sql = (query ?? ParamQuery.Instance()).ToSql(TableName, parameters);
            using (var db = Db.Context())
                return db.Query(sql, parameters);
        }

        /// <summary>The first row, or null when there is none.</summary>
        public dynamic GetDynamic(ParamQuery query, bool useCache = false)
        {
            var row = Rows(query).FirstOrDefault();
            return row == null ? null : new DynamicRow(row);
        }

        public List<dynamic> GetDynamicList(ParamQuery query)
        {
            return Rows(query).Select(r => (dynamic)new DynamicRow(r)).ToList();
        }

        /// <summary>One page of rows (.rows) and the count of all rows (.total).</summary>
        public dynamic GetDynamicListWithPaging(ParamQuery query)
        {
            var parameters = new List<object>();
            var countSql = query.ToCountSql(TableName, parameters);
            dynamic result = new ExpandoObject();
            result.rows = GetDynamicList(query);
            using (var db = Db.Context())
                result.total = RowMapper.ConvertTo<int>(db.Scalar(countSql, parameters));
            return result;
        }

        /// <summary>The first column of the first row, converted; default when there is no row.</summary>
        public T GetField<T>(ParamQuery query)
        {
            var parameters = new List<object>();
            var sql = query.ToSql(TableName, parameters);
            using (var db = Db.Context())
                return RowMapper.ConvertTo<T>(db.Scalar(sql, parameters));
        }

        public int Insert(ParamInsert insert)
        {
            var parameters = new List<object>();
            var sql = insert.ToSql(TableName, parameters);
            using (var db = Db.Context())
                return db.Execute(sql, parameters);
        }

        public int Update(ParamUpdate update)
        {
            var parameters = new List<object>();
            var sql = update.ToSql(TableName, parameters);
            using (var db = Db.Context())
                return db.Execute(sql, parameters);
        }

        public int Delete(ParamDelete delete)
        {
            var parameters = new List<object>();
            var sql = delete.ToSql(TableName, parameters);
            using (var db = Db.Context())
                return db.Execute(sql, parameters);
        }

        /// <summary>
        /// A new key for column of table: prefix, today's date in format (yyyy, yy, mm = month, dd),
        /// and a sequence of length digits, one past the highest key of today.
        /// </summary>
        public string StoreKeyWithType(string prefix, string format, int length, string table, string column)
        {
            var stem = Stem(prefix, format);
            var parameters = new List<object> { stem + "%", stem.Length + length };
            string last;
            using (var db = Db.Context())
                last = db.Scalar("select max(" + column + ") from " + table + " where " + column + " like @p0 and len(" + column + ")=@p1", parameters) as string;
            long next = 1;
            if (!string.IsNullOrEmpty(last) && long.TryParse(last.Substring(stem.Length), out var current))
                next = current + 1;
            return stem + next.ToString().PadLeft(length, '0');
        }

        /// <summary>As above; db is the caller's unit of work, if any (the key is read on its own context).</summary>
        public string StoreKeyWithType(IDbContext db, string prefix, string format, int length, string table, string column)
        {
            return StoreKeyWithType(prefix, format, length, table, column);
        }

        /// <summary>
        /// A new key for column field of the service's table (KeyType.Number): prefix, today's date
        /// in format (as StoreKeyWithType), then one past the highest number that follows them,
        /// at least length digits. Without a format the other key types imply theirs (KeyFormats);
        /// KeyType.Guid gives prefix and a new GUID.
        /// </summary>
        public string GetModelKey(KeyType type, string field, string prefix, string format = "", int length = 1)
        {
            if (type == KeyType.Guid)
                return (prefix ?? "") + Guid.NewGuid().ToString("N");
            if (type == KeyType.Time)
                prefix += DateTime.Now.ToString("yyyyMMddHHmmss");
            if (!System.Text.RegularExpressions.Regex.IsMatch(field ?? "", "^[A-Za-z_][A-Za-z0-9_]*$"))
                throw new ArgumentException("Invalid key column.", nameof(field));
            if (string.IsNullOrEmpty(format) && KeyFormats.TryGetValue(type, out var kind))
            {
                format = kind.Item1;
                length = Math.Max(length, kind.Item2);
            }
            var stem = Stem(prefix, format);
            List<Dictionary<string, object>> rows;
            using (var db = Db.Context())
                rows = db.Query("select " + field + " from " + TableName + " where " + field + " like @p0", new List<object> { stem + "%" });
            long max = 0;
            foreach (var key in rows.Select(r => Convert.ToString(r.Values.First())))
            {
                if (long.TryParse(key.Substring(stem.Length), out var n) && n > max)
                    max = n;
            }
            return stem + (max + 1).ToString().PadLeft(length, '0');
        }

        /// <summary>The date format and the least digits of the key types that imply them.</summary>
        private static readonly Dictionary<KeyType, Tuple<string, int>> KeyFormats = new Dictionary<KeyType, Tuple<string, int>>
        {
            [KeyType.KeyString] = Tuple.Create("yymmdd", 5),
            [KeyType.OrderKey] = Tuple.Create("yyyymmdd", 4),
            [KeyType.NumberMonth] = Tuple.Create("yyyymm", 4)
        };

        private static string Stem(string prefix, string format)
        {
            var now = DateTime.Now;
            return (prefix ?? "") + (format ?? "").Replace("yyyy", now.ToString("yyyy")).Replace("yy", now.ToString("yy"))
                .Replace("mm", now.ToString("MM")).Replace("dd", now.ToString("dd"));
        }

        /// <summary>
        /// A new key for column of the service's table; rule "maxplus": the highest numeric key plus step.
        /// </summary>
        public string GetNewKey(string column, string rule, int step = 1)
        {
            var keys = GetDynamicList(ParamQuery.Instance().Select(column + " as k"));
            long max = 0;
            foreach (var row in keys)
            {
                if (long.TryParse(Convert.ToString(row.k), out long value) && value > max)
                    max = value;
            }
            return (max + Math.Max(step, 1)).ToString();
        }

        /// <summary>As above; KeyType.MONTH puts year and month (yyyymm) after the prefix. db is the caller's unit of work, if any.</summary>
        public string GetModelKey(KeyType type, string field, string prefix, string format, int length, IDbContext db)
        {
            return GetModelKey(type, field, prefix, type == KeyType.MONTH && string.IsNullOrEmpty(format) ? "yyyymm" : format, length);
        }
    }

    /// <summary>A service whose rows are read as the entity T.</summary>
    public class ServiceBase<T> : ServiceBase where T : class, new()
    {
        protected override string TableName => typeof(T).Name;

        /// <summary>The first row as T, or null when there is none.</summary>
        public T GetModel(ParamQuery query, bool useCache = false)
        {
            var row = Rows(query).FirstOrDefault();
            return row == null ? null : RowMapper.ToModel<T>(row);
        }

        public List<T> GetModelList(ParamQuery query)
        {
            return Rows(query).Select(RowMapper.ToModel<T>).ToList();
        }

        /// <summary>Saves the model (the properties that hold a value); the new row's identity (ID).</summary>
        public int Add(T model)
        {
            using (var db = Db.Context())
            {
                db.Insert(TableName, model).AutoMap().Execute();
                return RowMapper.ConvertTo<int>(db.Scalar("select SCOPE_IDENTITY()", null));
            }
        }
    }
}
