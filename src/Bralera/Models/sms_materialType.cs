using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Material (product) types (table sms_materialType).</summary>
    public class sms_materialTypeService : ServiceBase
    {
        /// <summary>The industries of project orders: the material types marked GCType, as {IndustryType, Text}.</summary>
        public List<dynamic> GetValueTextByGCType()
        {
            return GetDynamicList(ParamQuery.Instance().Select("MaterialType as IndustryType,MaterialTypeName as Text").AndWhere("GCType", 1).OrderBy("MaterialType"));
        }
    }
}
