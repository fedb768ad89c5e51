using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>WeChat messages pushed to consumers (table sys_WXPushRecord), each carrying a RequestId the consumer answers with.</summary>
    public class sys_WXPushRecordService : ServiceBase
    {
        /// <summary>Marks the pushed message with this RequestId as answered (IsResponse, ResponseTime). Rows changed.</summary>
        public int ResponseRecord(string requestId)
        {
            return Update(ParamUpdate.Instance().Column("IsResponse", 1).Column("ResponseTime", DateTime.Now).AndWhere("RequestId", requestId));
        }
    }
}
