using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The device models a warranty-extension offer applies to (table sms_SecurityContrast).</summary>
    public class sms_SecurityContrastService : ServiceBase
    {
    }
}
