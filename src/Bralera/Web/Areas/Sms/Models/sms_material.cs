using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>
    /// A material: a whole machine (EquipmentType "618"), a part or a service item of an organize
    /// (table sms_material). LimitedTime is the warranty in days.
    /// </summary>
    public class sms_material
    {
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Model { get; set; }
        public string UsedBrand { get; set; }
        public string UsedType { get; set; }
        public string EquipmentType { get; set; }
        public string Unit { get; set; }
        public string Specifications { get; set; }
        public decimal? SalePrice { get; set; }
        public decimal? CostPrice { get; set; }
        public int? LimitedTime { get; set; }
        public string Pic { get; set; }
        public string Introduce { get; set; }
        public string OrganizeCode { get; set; }
        public bool? IsEnable { get; set; }
        public bool? IsMallUsed { get; set; }
        public bool? Deleted { get; set; }
        public DateTime? UpdateDate { get; set; }
    }

    public class sms_materialService : ServiceBase<sms_material>
    {
        private static readonly string[] KingDeeColumns = { "MaterialName", "Model", "UsedBrand", "Unit", "SalePrice", "CostPrice", "EquipmentType", "LimitedTime", "UsedType", "Specifications" };

        /// <summary>
        /// Writes a material pushed by the ERP: FactoryCode is the material code, CompanyCode its
        /// organize. An existing material is updated, a new one added enabled. Rows written.
        /// </summary>
        public int UpdateKingDeeMaterialInfo(Dictionary<string, string> data)
        {
            string code = data["FactoryCode"];
            var now = DateTime.Now;
            object Value(string column)
            {
                var text = data.TryGetValue(column, out var v) ? v : "";
                if (column == "SalePrice" || column == "CostPrice")
                    return decimal.TryParse(text, out var d) ? (object)d : null;
                if (column == "LimitedTime")
                    return int.TryParse(text, out var i) ? (object)i : null;
                return text;
            }
            if (GetField<string>(ParamQuery.Instance().Select("MaterialCode").AndWhere("MaterialCode", code)) != null)
            {
                var update = ParamUpdate.Instance().Column("OrganizeCode", data["CompanyCode"]).Column("UpdateDate", now);
                foreach (var column in KingDeeColumns)
                    update.Column(column, Value(column));
                return Update(update.AndWhere("MaterialCode", code));
            }
            var insert = ParamInsert.Instance().Column("MaterialCode", code).Column("OrganizeCode", data["CompanyCode"])
                .Column("IsEnable", true).Column("Deleted", false).Column("CreateDate", now).Column("UpdateDate", now);
            foreach (var column in KingDeeColumns)
                insert.Column(column, Value(column));
            return Insert(insert);
        }
    }
}
