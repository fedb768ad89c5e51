using System.Linq;
using Bralera.Core;

namespace Bralera.Utils
{
    /// <summary>Conditions the query builder gets from the handlers' search boxes.</summary>
    public static class ParamQueryExtensions
    {
        /// <summary>Keeps the rows where any of the columns contains the text; no condition when the text is empty.</summary>
        public static ParamQuery AndWhereLike(this ParamQuery query, string[] columns, string text)
        {
            if (string.IsNullOrEmpty(text) || columns == null || columns.Length == 0)
                return query;
            return query.AndWhere(columns[0], text, w => "(" + string.Join(" or ", columns.Select(c => c + " like " + w.Param("%" + text + "%"))) + ")");
        }
    }
}
