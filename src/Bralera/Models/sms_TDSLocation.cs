using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Rows of table sms_TDSLocation.</summary>
    public class sms_TDSLocationService : ServiceBase
    {
    }
}
