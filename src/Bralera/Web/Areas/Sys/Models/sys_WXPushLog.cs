using Bralera.Core;

namespace Bralera.Web.Areas.Sys.Models
{
    /// <summary>A push of WeChat reminders (table sys_WXPushLog) and the bookings it brought (DeclarationNum).</summary>
    public class sys_WXPushLog
    {
        public string PushLogID { get; set; }
        public int DeclarationNum { get; set; }
    }

    public class sys_WXPushLogService : ServiceBase<sys_WXPushLog>
    {
    }
}
