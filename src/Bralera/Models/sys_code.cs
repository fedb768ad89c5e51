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
    }

    public class sys_codeService : ServiceBase<sys_code>
    {
    }
}
