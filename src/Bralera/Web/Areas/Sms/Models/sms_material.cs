using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>A material: product, device or part (table sms_material).</summary>
    public class sms_material
    {
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialType { get; set; }
        public string Model { get; set; }
        public string Unit { get; set; }
        public string Specifications { get; set; }
        public string SaleType { get; set; }
        public decimal? SalePrice { get; set; }
        public int? LimitedTime { get; set; }
        public string FactoryCode { get; set; }
        public int? IsInstall { get; set; }
        public string ManagementStyle { get; set; }
        public string UsedBrand { get; set; }
        public string UsedType { get; set; }
    }

    /// <summary>Materials: products, devices and parts (table sms_material).</summary>
    public class sms_materialService : ServiceBase<sms_material>
    {
        /// <summary>One page ({rows, total}) of the enabled sales materials of an equipment type, brand, keyword (code, name, model).</summary>
        public object GetSalesOrderMaterialPage(string organizeCode, string industryType, string equipmentType, string usedBrand, string keyword, int pageSize, int pageIndex)
        {
            var query = ParamQuery.Instance().Select("MaterialCode,MaterialName,Model,Unit,SalePrice,UsedBrand,UsedType,EquipmentType,Pic,Specifications")
                .AndWhere("IsEnable", 1).AndWhere("Deleted", 0).OrderBy("MaterialCode").Paging(pageIndex, pageSize);
            if (!string.IsNullOrEmpty(equipmentType))
                query.AndWhere("EquipmentType", equipmentType);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("UsedBrand", usedBrand);
            if (!string.IsNullOrEmpty(keyword))
                query.AndWhere("", "(MaterialCode like @k or MaterialName like @k or Model like @k)", (System.Func<WhereData, string>)(w => ((string)w.Value).Replace("@k", w.Param("%" + keyword + "%"))));
            return GetDynamicListWithPaging(query);
        }

        /// <summary>Sets the type (UsedType) of the brand's materials by model: types maps a model to
        /// its type code. The materials changed.</summary>
        public int UpdateDeviceType(Dictionary<string, string> types, string brand)
        {
            var rows = 0;
            foreach (var type in types)
                rows += Update(ParamUpdate.Instance().Column("UsedType", type.Value).AndWhere("Model", type.Key).AndWhere("UsedBrand", brand));
            return rows;
        }
    }
}
