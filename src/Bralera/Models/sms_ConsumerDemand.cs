using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A need a consumer left in the mall (table sms_ConsumerDemand): who, where (codes and names) and which organize serves him.</summary>
    public class sms_ConsumerDemand
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Demand { get; set; }
        public string Organize { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sms_ConsumerDemandService : ServiceBase<sms_ConsumerDemand>
    {
    }
}
