namespace Bralera.Utils
{
    /// <summary>Code lists of the system (values are sys_code codes).</summary>
    public static class SystemEnum
    {
        public enum SMS_WorkOrderStatus
        {
            上门预约 = 613,
            已确认 = 731
        }
    }
}
