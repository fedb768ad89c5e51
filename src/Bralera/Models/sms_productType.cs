using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Product types (table sms_productType).</summary>
    public class sms_productTypeService : ServiceBase
    {
    }
}
