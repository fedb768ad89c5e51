using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A solution sent by mail, with the file sent (table sys_WaterSolutionEmail).</summary>
    public class sys_WaterSolutionEmailService : ServiceBase
    {
    }
}
