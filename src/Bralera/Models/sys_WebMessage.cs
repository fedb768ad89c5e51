using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Messages shown in the back office (table sys_WebMessage).</summary>
    public class sys_WebMessageService : ServiceBase
    {
    }
}
