namespace Bralera.Core.Core
{
    /// <summary>Fixed values the code compares with.</summary>
    public static class CommonString
    {
        /// <summary>The audit state of an account that may sign in (as sms_MoneyStorageService.Audited).</summary>
        public const string AUDIT_PASSED = "已审核";
    }
}
