namespace Bralera.Utils.CommonModel
{
    /// <summary>An area (province, city or district) by code and name.</summary>
    public class AddressModel
    {
        public string AddressCode { get; set; }
        public string AddressName { get; set; }
    }
}
