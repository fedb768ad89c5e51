/*
 * Collects a field list, a table and conditions, then builds one select whose values are bound to
 * @0, @1, … by their position in the Parameters array.
 */
using System.Linq;

namespace Bralera.Data
{
    /// <summary>Fluent select: Select(fields).From(table).AndWhere("a=@0").Parameters(values).QuerySingle().</summary>
    public class SelectBuilder
    {
        private readonly IDbContext context;
        private readonly string fields;
        private string from;
        private string where;
        private object[] parameters = new object[0];

        public SelectBuilder(IDbContext context, string fields)
        {
            this.context = context;
            this.fields = fields;
        }

        public SelectBuilder From(string from)
        {
            this.from = from;
            return this;
        }

        public SelectBuilder AndWhere(string condition)
        {
            where = string.IsNullOrEmpty(where) ? condition : where + " and " + condition;
            return this;
        }

        public SelectBuilder Parameters(object[] values)
        {
            parameters = values ?? new object[0];
            return this;
        }

        /// <summary>The first row, or null.</summary>
        public dynamic QuerySingle()
        {
            var sql = "select " + fields + " from " + from + (string.IsNullOrEmpty(where) ? "" : " where " + where);
            // Query reads every matching row into a list before the first one is taken.
            var row = context.Query(sql, parameters, "@").FirstOrDefault();
            return row == null ? null : new DynamicRow(row);
        }
    }
}
