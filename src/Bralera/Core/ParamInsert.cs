/*
 * Builds one insert as parameterized SQL, adding each value to the caller's parameter list so
 * markers continue after any already there.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bralera.Core
{
    /// <summary>An insert into the service's table: Column(name, value)….</summary>
    public class ParamInsert
    {
        private readonly List<KeyValuePair<string, object>> columns = new List<KeyValuePair<string, object>>();

        public static ParamInsert Instance()
        {
            return new ParamInsert();
        }

        /// <summary>Sets a column; a column set again keeps its place and takes the new value.</summary>
        public ParamInsert Column(string name, object value)
        {
            // Names match case-insensitively, so Column("Name", 1) then Column("name", 2) leaves
            // one column, spelled "name", holding 2.
            var at = columns.FindIndex(c => string.Equals(c.Key, name, System.StringComparison.OrdinalIgnoreCase));
            if (at >= 0)
                columns[at] = new KeyValuePair<string, object>(name, value);
            else
                columns.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public string ToSql(string table, IList<object> parameters)
        {
            // Each marker is its value's index in the shared list: with two parameters already
            // present, columns A and B get @p2 and @p3.
            var markers = columns.Select(c => { parameters.Add(c.Value); return "@p" + (parameters.Count - 1); }).ToList();
            return "insert into " + table + " (" + string.Join(",", columns.Select(c => c.Key)) + ") values (" + string.Join(",", markers) + ")";
        }
    }
}
