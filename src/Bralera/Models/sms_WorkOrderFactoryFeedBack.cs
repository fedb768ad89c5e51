/*
 * Holds one factory feedback row on a work order, with string constants naming its columns and a
 * service class typed to that row.
 */
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A feedback from the factory on a work order (table sms_WorkOrderFactoryFeedBack).</summary>
    public class sms_WorkOrderFactoryFeedBack
    {
        public string WorkOrderID { get; set; }
        public string GDContent { get; set; }
        public string GDMan { get; set; }
        /// <summary>
        /// Both times are nullable, so a row may carry no feedback or operation time.
        /// </summary>
        public DateTime? GDTime { get; set; }
        public DateTime? OperateTime { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            /// <summary>
            /// Each constant holds the same text as the property it names.
            /// </summary>
            public const string WorkOrderID = "WorkOrderID";
            public const string GDContent = "GDContent";
            public const string GDMan = "GDMan";
            public const string GDTime = "GDTime";
        }
    }

    /// <summary>
    /// Declares no members of its own, so all its behaviour comes from ServiceBase typed to the
    /// feedback row.
    /// </summary>
    public class sms_WorkOrderFactoryFeedBackService : ServiceBase<sms_WorkOrderFactoryFeedBack>
    {
    }
}
