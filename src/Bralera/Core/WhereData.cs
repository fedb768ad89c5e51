using System.Collections.Generic;

namespace Bralera.Core
{
    /// <summary>One where condition as a compare (Cp) sees it: the column, the value, and the
    /// statement's parameter list that a compare adds the value to.</summary>
    public class WhereData
    {
        private readonly IList<object> parameters;

        public WhereData(string column, object value, object[] args, IList<object> parameters)
        {
            Column = column;
            Value = value;
            Args = args;
            this.parameters = parameters;
        }

        public string Column { get; }
        public object Value { get; }
        public object[] Args { get; }

        /// <summary>Adds a value to the statement's parameters and returns its marker.</summary>
        public string Param(object value)
        {
            parameters.Add(value);
            return "@p" + (parameters.Count - 1);
        }

        public string Param()
        {
            return Param(Value);
        }

        /// <summary>The value itself is a piece of SQL.</summary>
        public string SQL()
        {
            var text = Value == null ? "" : Value.ToString();
            return text.Trim().Length == 0 ? "" : "(" + text + ")";
        }
    }
}
