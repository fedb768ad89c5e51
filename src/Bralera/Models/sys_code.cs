using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A code of the system's code lists (table sys_code).</summary>
    public class sys_code
    {
        public string Code { get; set; }
        public string CodeType { get; set; }
        public string Text { get; set; }
    }

    public class sys_codeService : ServiceBase<sys_code>
    {
        /// <summary>The enabled codes of a type as {value (the code's Value), text, pic}, in code order.</summary>
        public List<object> GetValueValueTextPicListByType(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Value as value,Text as text,Pic as pic").AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code"));
        }
    }
}
