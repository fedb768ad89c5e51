using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Service-year package texts of an organize (table sms_TempPackageText).</summary>
    public class sms_TempPackageTextService : ServiceBase
    {
    }
}
