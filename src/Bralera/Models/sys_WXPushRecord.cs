using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A WeChat reminder pushed about a device (table sys_WXPushRecord; PushLogID the push it was
    /// part of, type its kind), and whether the consumer then made a booking (IsDeclaration).
    /// </summary>
    public class sys_WXPushRecord
    {
        public int Id { get; set; }
        public string PushLogID { get; set; }
        public string DeviceNo { get; set; }
        public string type { get; set; }
        public bool? IsDeclaration { get; set; }
        public DateTime? DeclarationTime { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sys_WXPushRecordService : ServiceBase<sys_WXPushRecord>
    {
    }
}
