using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Pictures and drawings of a consumer's house (by ConsumerAddressId; FileSource tells which) (table gc_RetailsalesFilesEdit).</summary>
    public class gc_RetailsalesFilesEditService : ServiceBase
    {
    }
}
