/*
 * Keeps caller-written SQL and its values and runs them through the context with the "@" prefix,
 * so the SQL must refer to @0, @1, … in the order the values were given.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bralera.Data
{
    /// <summary>Hand-written SQL whose values are bound to @0, @1, … in order.</summary>
    public class SqlBuilder
    {
        private readonly IDbContext context;
        private readonly string sql;
        private readonly object[] parameters;

        public SqlBuilder(IDbContext context, string sql, object[] parameters)
        {
            this.context = context;
            this.sql = sql;
            this.parameters = parameters ?? new object[0];
        }

        public T QuerySingle<T>()
        {
            var row = context.Query(sql, parameters, "@").FirstOrDefault();
            // When no row comes back the result is default(T): null for classes, 0 for int.
            return row == null ? default(T) : RowMapper.ToModel<T>(row);
        }

        public dynamic QuerySingle()
        {
            var row = context.Query(sql, parameters, "@").FirstOrDefault();
            return row == null ? null : new DynamicRow(row);
        }

        public List<T> QueryMany<T>()
        {
            // Each row is mapped on its own with ToModel, so an empty result gives an empty list.
            return context.Query(sql, parameters, "@").Select(RowMapper.ToModel<T>).ToList();
        }

        public int Execute()
        {
            return context.Execute(sql, parameters, "@");
        }
    }
}
