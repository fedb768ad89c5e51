/*
 * Wraps one row dictionary so callers can write row.Name or row["Name"] on a dynamic value, while
 * the IDictionary members expose the same storage to code such as serialisers. All access, dynamic
 * or typed, reads and writes one private dictionary.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Bralera.Data
{
    /// <summary>
    /// One result row read as `dynamic`: members are the columns, matched without regard to case
    /// (as SQL Server matches column names); serialises as a JSON object.
    /// </summary>
    public class DynamicRow : DynamicObject, IDictionary<string, object>
    {
        private readonly Dictionary<string, object> values;

        public DynamicRow(Dictionary<string, object> values)
        {
            // The row is copied into a new case-insensitive dictionary, so setting a member never
            // changes the caller's dictionary, and a source built with another comparer still
            // matches Name and NAME alike; a source holding both "a" and "A" throws here.
            this.values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
        }

        public override IEnumerable<string> GetDynamicMemberNames() => values.Keys;

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Returning false for an absent column makes the dynamic access fail at run time
            // instead of yielding null.
            return values.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            values[binder.Name] = value;
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            // The index is turned into a string key, so row[0] looks up a column named "0", not
            // the first column.
            return values.TryGetValue(Convert.ToString(indexes[0]), out result);
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            values[Convert.ToString(indexes[0])] = value;
            return true;
        }

        /// <summary>
        /// Unlike TryGetValue, this indexer throws for a missing key.
        /// </summary>
        public object this[string key] { get => values[key]; set => values[key] = value; }
        public ICollection<string> Keys => values.Keys;
        public ICollection<object> Values => values.Values;
        public int Count => values.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => values.Add(key, value);
        public void Add(KeyValuePair<string, object> item) => values.Add(item.Key, item.Value);
        public void Clear() => values.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((IDictionary<string, object>)values).Contains(item);
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((IDictionary<string, object>)values).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        public bool Remove(string key) => values.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => ((IDictionary<string, object>)values).Remove(item);
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => values.GetEnumerator();
    }
}
