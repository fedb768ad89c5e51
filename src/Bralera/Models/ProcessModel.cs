using System;

namespace Bralera.Models
{
    /// <summary>One step in the life of a stock bill: what happened, who did it and when.</summary>
    public class ProcessModel
    {
        public string Title { get; set; }
        public string State { get; set; }
        public string Person { get; set; }
        public string Remark { get; set; }
        public DateTime? Date { get; set; }
    }
}
