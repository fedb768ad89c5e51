using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The contact people of a consumer (table sms_ContactPerson).</summary>
    public class sms_ContactPersonService : ServiceBase
    {
    }
}
