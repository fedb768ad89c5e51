/*
 * Holds the parts of a select until ToSql or ToCountSql renders them; both write into one
 * caller-supplied parameter list, so each statement needs a fresh list, as the where values are
 * added again on every render.
 */
using System;
using System.Collections.Generic;

namespace Bralera.Core
{
    /// <summary>
    /// A select built step by step: Select(fields).From(tables).AndWhere(…).GroupBy(…).OrderBy(…)
    /// .Paging(page, size). Without From it reads the service's own table; values become parameters.
    /// </summary>
    public class ParamQuery
    {
        private string fields = "*";
        private string from;
        private string groupBy;
        private string orderBy;
        private readonly WhereList where = new WhereList();

        public int PageIndex { get; private set; }
        public int PageSize { get; private set; }

        public static ParamQuery Instance()
        {
            return new ParamQuery();
        }

        public ParamQuery Select(string fields)
        {
            // A blank field list falls back to *, so Select(null) reads every column.
            this.fields = string.IsNullOrWhiteSpace(fields) ? "*" : fields;
            return this;
        }

        public ParamQuery Select(params string[] fields)
        {
            // Joins the names with commas: ("a", "b") gives a,b.
            return Select(string.Join(",", fields));
        }

        public ParamQuery Select()
        {
            return Select("*");
        }

        public ParamQuery From(string from)
        {
            this.from = from;
            return this;
        }

        public ParamQuery AndWhere(string column, object value, Func<WhereData, string> compare = null, params object[] args)
        {
            where.Add(column, value, compare, args);
            return this;
        }

        public ParamQuery GroupBy(string groupBy)
        {
            this.groupBy = groupBy;
            return this;
        }

        public ParamQuery OrderBy(string orderBy)
        {
            this.orderBy = orderBy;
            return this;
        }

        public ParamQuery Paging(int pageIndex, int pageSize)
        {
            // Page numbers start at 1; 0 or less is raised to 1, while a page size of 0 or less
            // turns paging off in ToSql.
            PageIndex = pageIndex < 1 ? 1 : pageIndex;
            PageSize = pageSize;
            return this;
        }

        private string Body(string table, IList<object> parameters)
        {
            return " from " + (string.IsNullOrWhiteSpace(from) ? table : from) + where.ToSql(parameters)
                + (string.IsNullOrWhiteSpace(groupBy) ? "" : " group by " + groupBy);
        }

        /// <summary>The select, one page of it when Paging was set.</summary>
        public string ToSql(string table, IList<object> parameters)
        {
            var sql = "select " + fields + Body(table, parameters)
                + (string.IsNullOrWhiteSpace(orderBy) ? "" : " order by " + orderBy);
            // Page 3 of 20 rows skips (3-1)*20 = 40 rows and fetches 20; SQL Server accepts offset
            // only after an order by, so a paged query needs OrderBy.
            if (PageSize > 0)
                sql += " offset " + (PageIndex - 1) * PageSize + " rows fetch next " + PageSize + " rows only";
            return sql;
        }

        /// <summary>The number of rows the select gives without paging.</summary>
        public string ToCountSql(string table, IList<object> parameters)
        {
            // Order by and paging are left out; with a group by the grouped select is counted as a
            // subquery, so the total is the number of groups.
            return string.IsNullOrWhiteSpace(groupBy)
                ? "select count(*)" + Body(table, parameters)
                : "select count(*) from (select " + fields + Body(table, parameters) + ") t";
        }
    }
}
