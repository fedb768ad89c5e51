using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A dealer's request to draw commission money (table sms_AgentWithDraw); PayState once paid.</summary>
    public class sms_AgentWithDraw
    {
        /// <summary>Column names.</summary>
        public static class _
        {
            public const string RowId = "RowId";
            public const string PayState = "PayState";
            public const string PayTime = "PayTime";
            public const string PayPic = "PayPic";
            public const string Remark = "Remark";
        }
    }

    public class sms_AgentWithDrawService : ServiceBase<sms_AgentWithDraw>
    {
    }
}
