/*
 * Holds one served area per row, with a typed service class for reading and writing these rows.
 */
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>An area a technician serves (table sms_WorkerArea).</summary>
    public class sms_WorkerArea
    {
        public string Rowid { get; set; }
        public string WorkerCode { get; set; }
        public string Province { get; set; }
        public string ProvinceName { get; set; }
        public string City { get; set; }
        public string CityName { get; set; }
        public string Town { get; set; }
        public string TownName { get; set; }
    }

    /// <summary>
    /// Declares no members of its own, so every query or save goes through the inherited
    /// ServiceBase&lt;sms_WorkerArea&gt; methods.
    /// </summary>
    public class sms_WorkerAreaService : ServiceBase<sms_WorkerArea>
    {
    }
}
