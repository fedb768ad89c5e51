/*
 * Builds a delete statement: From may name the table, AndWhere adds conditions, and ToSql renders
 * them, filling the caller's parameter list.
 */
using System;
using System.Collections.Generic;

namespace Bralera.Core
{
    /// <summary>A delete from the service's table (or the one named by From) with its conditions.</summary>
    public class ParamDelete
    {
        private string table;
        private readonly WhereList where = new WhereList();

        public static ParamDelete Instance()
        {
            return new ParamDelete();
        }

        public ParamDelete From(string table)
        {
            this.table = table;
            return this;
        }

        public ParamDelete AndWhere(string column, object value, Func<WhereData, string> compare = null, params object[] args)
        {
            where.Add(column, value, compare, args);
            return this;
        }

        /// <summary>
        /// A table left unset or blank falls back to defaultTable, the calling service's table;
        /// conditions append their values to parameters.
        /// </summary>
        public string ToSql(string defaultTable, IList<object> parameters)
        {
            return "delete from " + (string.IsNullOrWhiteSpace(table) ? defaultTable : table) + where.ToSql(parameters);
        }
    }
}
