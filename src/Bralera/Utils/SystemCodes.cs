namespace Bralera.Utils
{
    /// <summary>Codes of the system's code list (sys_code) that the code names.</summary>
    public static class SystemCodes
    {
        /// <summary>Statuses of a project (gc_WorkOrder) order.</summary>
        public enum WorkOrderStatus
        {
            SignedContract = 616,
            /// <summary>Submitted by the technician, waiting for the supervisor's audit.</summary>
            GCApproval = 617,
            /// <summary>Passed by the supervisor, waiting for the return visit.</summary>
            GCSucceed = 786,
            QaApproval = 618,
            QaSucceed = 793,
            XffkSucceed = 785,
            /// <summary>The technician asked to return the order.</summary>
            ReturnAppr = 788
        }
    }
}
