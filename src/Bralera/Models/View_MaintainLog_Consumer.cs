using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Maintenance logs with their consumers (queried through the views named in each query).</summary>
    public class View_MaintainLog_ConsumerService : ServiceBase
    {
    }
}
