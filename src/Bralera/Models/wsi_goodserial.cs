using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Serial-numbered goods a technician holds (table wsi_goodserial).</summary>
    public class wsi_goodserialService : ServiceBase
    {
    }
}
