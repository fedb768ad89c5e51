using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A code of the system's code lists (table sys_code).</summary>
    public class sys_code
    {
        public string Code { get; set; }
        public string CodeType { get; set; }
        public string Text { get; set; }
        public string ParentCode { get; set; }
        public string Description { get; set; }
        public string PicUrl { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string value = "value";
        }
    }

    public class sys_codeService : ServiceBase<sys_code>
    {
        /// <summary>The text of the code; "" when the code is unknown.</summary>
        public string GetTextByCode(string code)
        {
            return GetField<string>(ParamQuery.Instance().Select("Text").AndWhere("Code", code)) ?? "";
        }
    }
}
