using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>A material (product, part or service) of the catalogue (table sms_material).</summary>
    public class sms_material
    {
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialType { get; set; }
        public string Model { get; set; }
        public string FactoryCode { get; set; }
        public string UsedType { get; set; }
        public string SaleType { get; set; }
        public string Unit { get; set; }
        public decimal? SalePrice { get; set; }
        public int? LimitedTime { get; set; }
        public bool? IsInstall { get; set; }
    }

    public class sms_materialService : ServiceBase<sms_material>
    {
    }
}
