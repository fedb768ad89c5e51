/*
 * Compare functions that each render one where condition as SQL; a compared value is added to the
 * statement's parameter list and named @pN, N being its index there.
 */
using System;

namespace Bralera.Core
{
    /// <summary>The compares a where condition can use; each renders one condition.</summary>
    public static class Cp
    {
        /// <summary>
        /// Wraps the value's text in parentheses, or gives an empty string when the value is null
        /// or blank; e.g. a=1 gives (a=1).
        /// </summary>
        public static string SQL(WhereData where)
        {
            return where.SQL();
        }

        public static readonly Func<WhereData, string> Equal = w => w.Value == null ? w.Column + " is null" : w.Column + "=" + w.Param();
        public static readonly Func<WhereData, string> NotEqual = w => w.Value == null ? w.Column + " is not null" : w.Column + "<>" + w.Param();
        public static readonly Func<WhereData, string> Greater = w => w.Column + ">" + w.Param();
        public static readonly Func<WhereData, string> GreaterEqual = w => w.Column + ">=" + w.Param();
        public static readonly Func<WhereData, string> Less = w => w.Column + "<" + w.Param();
        public static readonly Func<WhereData, string> LessEqual = w => w.Column + "<=" + w.Param();
        /// <summary>At least the value, or 0 (no limit set).</summary>
        public static readonly Func<WhereData, string> GreaterEqualAnd0 = w => "(" + w.Column + ">=" + w.Param() + " or " + w.Column + "=0)";
        /// <summary>
        /// Wildcards go into the parameter: abc is passed as %abc%.
        /// </summary>
        public static readonly Func<WhereData, string> Like = w => w.Column + " like " + w.Param("%" + w.Value + "%");
        public static readonly Func<WhereData, string> StartWith = w => w.Column + " like " + w.Param(w.Value + "%");
        /// <summary>The value is a ready list of SQL values, e.g. 'a','b' or 1,2.</summary>
        public static readonly Func<WhereData, string> In = w => w.Column + " in (" + w.Value + ")";
        /// <summary>
        /// Ignores the value and adds no parameter.
        /// </summary>
        public static readonly Func<WhereData, string> FitNULL = w => "(" + w.Column + " is null or " + w.Column + "='')";
        public static readonly Func<WhereData, string> NotFitNULL = w => "(" + w.Column + " is not null and " + w.Column + "<>'')";

        public static ParamQuery Instance()
        {
            return ParamQuery.Instance();
        }
    }
}
