namespace Bralera.Utils
{
    /// <summary>Work-order statuses (sys_code codes) the technicians' app tests for; ToString() gives the code.</summary>
    public static class thirdyclstatus
    {
        public const int 已转销单 = 785;
        public const int 已关单 = 616;
        public const int 已完工 = 617;
        public const int 质控审核 = 786;
        public const int 已申请退回 = 788;
        public const int 客户取消 = 789;
        public const int 财务审核 = 790;
    }
}
