
namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Incoming work-order request: a key plus a data section holding action, order, product and
    /// data parts.
    /// </summary>
    public class AcceptWorkOrder
    {
        public string key { get; set; }
        public OLData data { get; set; }
    }
    public class OLData
    {
        /// <summary>
        /// Typed as dynamic, so the JSON deserializer accepts any shape here and the handlers read its members.
        /// </summary>
        public dynamic action { get; set; }
        public dynamic order { get; set; }
        public dynamic product { get; set; }
        public dynamic data { get; set; }
    }
    public class ServiceManual
    {
        public string Content { get; set; }
        public string Manualcode { get; set; }
        public string Title { get; set; }
    } 
}
