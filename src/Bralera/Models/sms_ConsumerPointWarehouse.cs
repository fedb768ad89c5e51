using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// The goods kept for a consumer's bought package (table sms_ConsumerPointWarehouse): one row
    /// per piece, billno the package's serial number, status 811 once installed (InstallDate).
    /// </summary>
    public class sms_ConsumerPointWarehouseService : ServiceBase
    {
    }
}
