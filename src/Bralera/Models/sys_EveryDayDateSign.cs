/*
 * Maps one member's daily check-in row, holding his last check-in time and his count of
 * consecutive days. The nested _ class gives the column names as constants for queries. The
 * service adds nothing to its generic base.
 */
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
        public string ClientMobile { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string ConsumerID = "ConsumerID";
            public const string ClientMobile = "ClientMobile";
            public const string AddTime = "AddTime";
            public const string ContinueDates = "ContinueDates";
        }
    }

    public class sys_EveryDayDateSignService : ServiceBase<sys_EveryDayDateSign>
    {
    }
}
