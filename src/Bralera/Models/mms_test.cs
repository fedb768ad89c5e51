using System.Collections.Generic;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Imported test data (table mms_test): lines of text per brand.</summary>
    public class mms_testService : ServiceBase
    {
        /// <summary>The brand's lines, in the order imported.</summary>
        public List<string> GetTempData(string brand)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Content").AndWhere("Brand", brand).OrderBy("ID"))
                .Select(r => (string)r.Content).ToList();
        }
    }
}
