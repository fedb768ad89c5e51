using Bralera.Web.Areas.Sms.Models;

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
        /// Typed as object, so the JSON deserializer accepts any shape here.
        /// </summary>
        public object action { get; set; }
        public object order { get; set; }
        public object product { get; set; }
        public object data { get; set; }
    }
    public class ServiceManual
    {
        public object Content { get; set; }
        public object Manualcode { get; set; }
        public object Title { get; set; }
    } 
}
