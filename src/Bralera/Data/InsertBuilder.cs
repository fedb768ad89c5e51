using System.Collections.Generic;
using System.Linq;

namespace Bralera.Data
{
    /// <summary>Fluent insert: Insert(table).Column(name, value[, type]).Execute().</summary>
    public class InsertBuilder
    {
        private readonly IDbContext context;
        private readonly string table;
        private readonly object model;
        private readonly List<string> columns = new List<string>();
        private readonly List<object> values = new List<object>();

        public InsertBuilder(IDbContext context, string table, object model = null)
        {
            this.context = context;
            this.table = table;
            this.model = model;
        }

        /// <summary>Every property of the model that is set (not null) becomes a column; ID is left to the database.</summary>
        public InsertBuilder AutoMap()
        {
            foreach (var prop in model.GetType().GetProperties())
            {
                var value = prop.GetValue(model);
                if (value != null && prop.Name != "ID" && prop.GetIndexParameters().Length == 0)
                    Column(prop.Name, value);
            }
            return this;
        }

        public InsertBuilder Column(string name, object value, DataTypes type = DataTypes.Object)
        {
            columns.Add(name);
            values.Add(value);
            return this;
        }

        /// <summary>One column per public property of the model that holds a value, except the names ignored.</summary>
        public InsertBuilder AutoMap(params string[] ignore)
        {
            foreach (var prop in model.GetType().GetProperties())
            {
                var value = prop.CanRead && prop.GetIndexParameters().Length == 0 ? prop.GetValue(model) : null;
                if (value != null && !ignore.Contains(prop.Name))
                    Column(prop.Name, value);
            }
            return this;
        }

        public int Execute()
        {
            var sql = "insert into " + table + " (" + string.Join(",", columns) + ") values ("
                + string.Join(",", columns.Select((c, i) => "@p" + i)) + ")";
            return context.Execute(sql, values);
        }
    }
}
