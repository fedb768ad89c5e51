using Newtonsoft.Json;

namespace Bralera.Utils
{
    /// <summary>JSON text to objects.</summary>
    public static class JsonHelper
    {
        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
