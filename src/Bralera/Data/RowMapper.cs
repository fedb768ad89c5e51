/*
 * Converts the dictionaries that DbContext.Query yields. ToModel uses the target type to choose
 * between a single value, a DynamicRow and an object filled from its properties, and every value
 * passes through ConvertTo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Bralera.Data
{
    /// <summary>Turns result rows into typed models, scalars or dynamic rows.</summary>
    public static class RowMapper
    {
        public static T ToModel<T>(Dictionary<string, object> row)
        {
            // For scalar targets only the first value the row yields is used; for example,
            // QuerySingle<int> over "select count(*)" returns the count.
            if (IsScalar(typeof(T)))
                return ConvertTo<T>(row.Values.FirstOrDefault());
            if (typeof(T) == typeof(object))
                return (T)(object)new DynamicRow(row);
            var model = Activator.CreateInstance<T>();
            foreach (var prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Columns without a writable property are skipped, and properties without a column
                // keep their defaults. Name matching ignores case when the row comes from Query.
                if (prop.CanWrite && row.TryGetValue(prop.Name, out var value))
                    prop.SetValue(model, ConvertTo(value, prop.PropertyType));
            }
            return model;
        }

        public static T ConvertTo<T>(object value)
        {
            return (T)ConvertTo(value, typeof(T));
        }

        public static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // Null converts to 0 for int, and to null for int? or string.
            if (value == null || value == DBNull.Value)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target == typeof(object) || target.IsInstanceOfType(value))
                return value;
            if (target == typeof(string))
                return value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value);
            // Only "1", or "true" in any case, becomes true; "yes" or "0" gives false.
            if (target == typeof(bool) && value is string s)
                return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (target == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt32(value));
            if (value is string text && text.Length == 0)
                return Activator.CreateInstance(target);
            // ChangeType covers numeric conversions; for example, a long 5 becomes int 5 for an
            // int property.
            if (value is IConvertible)
                return Convert.ChangeType(value, target);
            return TypeDescriptor.GetConverter(target).ConvertFrom(value);
        }

        private static bool IsScalar(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
        }
    }
}
