using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Rows of table sys_config.</summary>
    public class sys_configService : ServiceBase
    {
    }
}
