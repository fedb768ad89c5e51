

namespace Bralera.Core.Core
{
    /// <summary>Shared constants: the sys_code codes of a work order's status stages.</summary>
    public static class CommonString
    {
        /// <summary>Dispatched to the technician, not yet taken up.</summary>
        public const string SEND_SERVICE_STATUS = "731";
        /// <summary>Taken up (booked) by the technician and being handled.</summary>
        public const string RECEIVING_SERVICE_STATUS = "613";
        /// <summary>Completed by the technician.</summary>
        public const string COMPLETE_SERVICE_STATUS = "617";
        /// <summary>The audit state of an account that may sign in (as sms_MoneyStorageService.Audited).</summary>
        public const string AUDIT_PASSED = "已审核";
        /// <summary>The technician asked to send the order back.</summary>
        public const string BACKING_SERVICE_STATUS = "788";
        /// <summary>Return visit: not yet called.</summary>
        public const string UNCALL_WORKREWIVE = "0";
        /// <summary>Return visit: maintenance plan to carry out.</summary>
        public const string EXECUTE_MAINTAINPLAN_STATAUS = "2";
        /// <summary>The review state (sms_WorkReview.ReviewState) of a questionnaire already answered.</summary>
        public const string COMMPLETE_WORKREWIVE = "620";
    }
}
