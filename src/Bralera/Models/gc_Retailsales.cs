using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Rows of table gc_Retailsales.</summary>
    public class gc_RetailsalesService : ServiceBase
    {
    }
}
