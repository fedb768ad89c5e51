using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer (customer) (table sms_Consumer); Deleted marks removed ones.</summary>
    public class sms_Consumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Tel { get; set; }
        public string Phone { get; set; }
        public string SpareMobile { get; set; }
        public string RVPerson { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Province { get; set; }
        public string ProvinceName { get; set; }
        public string City { get; set; }
        public string CityName { get; set; }
        public string Town { get; set; }
        public string TownName { get; set; }
        public string Zone { get; set; }
        public string ZoneName { get; set; }
        public string Community { get; set; }
        public string CommunityName { get; set; }
        public string Area { get; set; }
        public string DetailAddress { get; set; }
        public bool? Deleted { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatePerson { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string ConsumerID = "ConsumerID";
        }
    }

    /// <summary>Consumers (customers) of the agents and technicians (table sms_Consumer); Deleted marks removed ones.</summary>
    public class sms_ConsumerService : ServiceBase<sms_Consumer>
    {
    }
}
