using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Errors the handlers log (table app_error_log).</summary>
    public class app_error_logService : ServiceBase
    {
    }
}
