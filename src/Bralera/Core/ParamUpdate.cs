using System;
using System.Collections.Generic;
using System.Linq;

namespace Bralera.Core
{
    /// <summary>An update of the service's table (or the one named by Update): Column(name, value)…AndWhere(…).</summary>
    public class ParamUpdate
    {
        private string table;
        private readonly List<KeyValuePair<string, object>> columns = new List<KeyValuePair<string, object>>();
        private readonly WhereList where = new WhereList();

        public static ParamUpdate Instance()
        {
            return new ParamUpdate();
        }

        public ParamUpdate Update(string table)
        {
            this.table = table;
            return this;
        }

        /// <summary>Sets a column; a column set again keeps its place and takes the new value.</summary>
        public ParamUpdate Column(string name, object value)
        {
            var at = columns.FindIndex(c => string.Equals(c.Key, name, System.StringComparison.OrdinalIgnoreCase));
            if (at >= 0)
                columns[at] = new KeyValuePair<string, object>(name, value);
            else
                columns.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public ParamUpdate AndWhere(string column, object value, Func<WhereData, string> compare = null, params object[] args)
        {
            where.Add(column, value, compare, args);
            return this;
        }

        /// <summary>The same as AndWhere with an equal compare.</summary>
        public ParamUpdate Where(string column, object value)
        {
            return AndWhere(column, value);
        }

        public string ToSql(string defaultTable, IList<object> parameters)
        {
            var sets = columns.Select(c => { parameters.Add(c.Value); return c.Key + "=@p" + (parameters.Count - 1); }).ToList();
            return "update " + (string.IsNullOrWhiteSpace(table) ? defaultTable : table) + " set " + string.Join(",", sets) + where.ToSql(parameters);
        }
    }
}
