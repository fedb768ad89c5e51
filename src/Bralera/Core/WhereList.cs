using System;
using System.Collections.Generic;
using System.Linq;

namespace Bralera.Core
{
    /// <summary>The where conditions shared by the query, update and delete builders.</summary>
    public class WhereList
    {
        private readonly List<Tuple<string, object, Func<WhereData, string>, object[]>> items =
            new List<Tuple<string, object, Func<WhereData, string>, object[]>>();

        public void Add(string column, object value, Func<WhereData, string> compare, object[] args)
        {
            items.Add(Tuple.Create(column, value, compare ?? Cp.Equal, args));
        }

        /// <summary>" where a and b", or "" when there is no condition.</summary>
        public string ToSql(IList<object> parameters)
        {
            var parts = items
                .Select(i => i.Item3(new WhereData(i.Item1, i.Item2, i.Item4, parameters)))
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToList();
            return parts.Count == 0 ? "" : " where " + string.Join(" and ", parts);
        }
    }
}
