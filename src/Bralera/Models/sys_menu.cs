using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The admin front end's menu entries (table sys_menu).</summary>
    public class sys_menuService : ServiceBase
    {
    }
}
