using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>An address of a consumer, the place a work order is served at (table sms_ConsumerAddress).</summary>
    public class sms_ConsumerAddress
    {
        public int ID { get; set; }
        public string ConsumerID { get; set; }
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
        public string DetailAddress { get; set; }
        public bool IsActived { get; set; }
        public int Deleted { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sms_ConsumerAddressService : ServiceBase<sms_ConsumerAddress>
    {
    }
}
