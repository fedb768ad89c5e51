using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>Materials: products, devices and parts (table sms_material).</summary>
    public class sms_materialService : ServiceBase
    {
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
