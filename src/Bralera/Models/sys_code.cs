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
        /// <summary>The enabled top-level codes of a type (no ParentCode) as value/text with their picture, in Seq order.</summary>
        public List<dynamic> GetParentValueTextListByTypeNoNull(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text,PicUrl")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1)
                .AndWhere("ParentCode", null, Cp.FitNULL).OrderBy("Seq asc"));
        }

        /// <summary>The enabled codes of a type as value/text for the mini programs, in Seq order.</summary>
        public List<object> GetValueTextListByTypeMicro(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Seq asc"));
        }
    }
}
