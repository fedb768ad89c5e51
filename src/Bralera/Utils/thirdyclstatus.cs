namespace Bralera.Utils
{
    /// <summary>Work-order statuses (sys_code codes) the technicians' app tests for.</summary>
    public enum thirdyclstatus
    {
        已转销单 = 785,
        已关单 = 616,
        已完工 = 617,
        质控审核 = 786,
        已申请退回 = 788,
        客户取消 = 789,
        财务审核 = 790
    }
}
