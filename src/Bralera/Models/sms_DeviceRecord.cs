using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Consumers' devices (table sms_DeviceRecord), each at one of the consumer's addresses.</summary>
    public class sms_DeviceRecordService : ServiceBase
    {
    }
}
