using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician's memos (table sms_WorkerMemo).</summary>
    public class sms_WorkerMemoService : ServiceBase
    {
    }
}
