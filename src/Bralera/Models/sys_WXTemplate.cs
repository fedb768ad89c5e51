using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The WeChat template messages by type (table sys_WXTemplate).</summary>
    public class sys_WXTemplateService : ServiceBase
    {
        /// <summary>The template of that type (TemplateType), or null.</summary>
        public dynamic GetWXTemplateByType(string type)
        {
            return GetDynamic(ParamQuery.Instance().AndWhere("TemplateType", type));
        }
    }
}
