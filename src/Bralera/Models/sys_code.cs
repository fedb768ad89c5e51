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
        /// <summary>The text of a code; "" when the code is unknown.</summary>
        public string GetTextByCode(string code)
        {
            return GetModel(ParamQuery.Instance().AndWhere("Code", code))?.Text ?? "";
        }
    }
}
