using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Warranty-extension offers (table sms_SecurityProduct; ExtendYearName in days).</summary>
    public class sms_SecurityProductService : ServiceBase
    {
    }
}
