using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A member's last daily check-in and his streak of days (table sys_EveryDayDateSign).</summary>
    public class sys_EveryDayDateSign
    {
        public string ConsumerID { get; set; }
        public DateTime AddTime { get; set; }
        public int ContinueDates { get; set; }
    }

    public class sys_EveryDayDateSignService : ServiceBase<sys_EveryDayDateSign>
    {
    }
}
