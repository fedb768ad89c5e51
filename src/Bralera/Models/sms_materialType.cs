using System.Collections.Generic;
using System.Linq;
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

        /// <summary>The top material types (no ParentCode) as {value, text, pic}; first an "all" item when withAll.</summary>
        public List<object> GetParentValueTextListByType(bool withAll)
        {
            return WithAll(GetDynamicList(ParamQuery.Instance().Select("MaterialType as value,MaterialTypeName as text,PicUrl as pic")
                .AndWhere("ParentCode", null, Cp.FitNULL).OrderBy("MaterialType")), withAll);
        }

        /// <summary>The material types under parentCode as {value, text, pic}; first an "all" item when withAll.</summary>
        public List<object> GetValueTextListByParentCode(string parentCode, bool withAll)
        {
            return WithAll(GetDynamicList(ParamQuery.Instance().Select("MaterialType as value,MaterialTypeName as text,PicUrl as pic")
                .AndWhere("ParentCode", parentCode).OrderBy("MaterialType")), withAll);
        }

        private static List<object> WithAll(List<dynamic> rows, bool withAll)
        {
            var list = rows.Cast<object>().ToList();
            if (withAll)
                list.Insert(0, new { value = "", text = "全部", pic = "" });
            return list;
        }
    }
}
