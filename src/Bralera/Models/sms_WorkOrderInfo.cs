using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Titled notes with pictures that go with a work order (table sms_WorkOrderInfo).</summary>
    public class sms_WorkOrderInfoService : ServiceBase
    {
    }
}
