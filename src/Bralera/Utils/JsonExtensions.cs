namespace Bralera.Utils
{
    /// <summary>SerializeObject() on any value (as JsonAllStringConvert.SerializeObject does).</summary>
    public static class JsonExtensions
    {
        public static string SerializeObject(this object value)
        {
            return JsonAllStringConvert.SerializeObject(value);
        }
    }
}
