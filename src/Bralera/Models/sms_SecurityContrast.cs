using Bralera.Core;
using System.Collections.Generic;
using System.Linq;

namespace Bralera.Models
{

    public class sms_SecurityContrastService : ServiceBase<sms_SecurityContrast>
    {
        /// <summary>The model lists of the warranty products given ('|' or ',' separated numbers).</summary>
        public List<sms_SecurityContrast> GetProductNo(string products)
        {
            var numbers = (products ?? "").Split('|', ',').Where(n => n.Trim() != "").Select(n => (object)n.Trim()).ToList();
            if (numbers.Count == 0)
                return new List<sms_SecurityContrast>();
            return GetModelList(ParamQuery.Instance().Select("ProductID,Model")
                .AndWhere("ProductID", null, w => "ProductID in (" + string.Join(",", numbers.Select(w.Param)) + ")"));
        }
    }
    /// <summary>The device models (comma-separated in Model) a warranty product covers (table sms_SecurityContrast).</summary>
    public class sms_SecurityContrast
    {
        public string ProductID { get; set; }
        public string Model { get; set; }
    }
}
