using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Material (product) types (table sms_materialType).</summary>
    public class sms_materialTypeService : ServiceBase
    {
    }
}
