/*
 * Thin wrappers over Newtonsoft.Json with its default settings, so numbers and booleans keep their
 * JSON types.
 */
using Newtonsoft.Json;

namespace Bralera.Utils
{
    /// <summary>JSON text to objects and back.</summary>
    public static class JsonHelper
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T ToObject<T>(string json)
        {
            // Null or empty text gives default(T) instead of throwing.
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
