/*
 * Makes Newtonsoft.Json write primitives, enums, decimals, DateTime and Guid values as JSON
 * strings, while objects and arrays keep their shape. SerializeObject goes through one shared
 * settings object holding this converter, and since the converter never reads, deserialising keeps
 * the default handling.
 */
using System;
using Newtonsoft.Json;

namespace Bralera.Utils
{
    /// <summary>Serialises every plain value as a string: numbers, booleans and dates as text.</summary>
    public class JsonAllStringConvert : JsonConverter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new JsonAllStringConvert() }
        };

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            // Nullable types are unwrapped first, so an int? property is matched as int.
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Dates lose milliseconds and time zone; other values use the invariant culture, so
            // 2.5m becomes "2.5" whatever the server's locale.
            if (value is DateTime date)
                writer.WriteValue(date.ToString("yyyy-MM-dd HH:mm:ss"));
            else if (value is bool flag)
                writer.WriteValue(flag ? "true" : "false");
            else
                writer.WriteValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
