namespace Bralera.Models
{
    /// <summary>An address as sys_addressCode ids of its province, city and district (Town).</summary>
    public class Address
    {
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
    }
}
