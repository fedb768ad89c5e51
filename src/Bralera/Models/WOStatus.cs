namespace Bralera.Models
{
    /// <summary>Work-order statuses (sys_code codes) of the dispatch queue.</summary>
    public enum WOStatus
    {
        WaitDistribution = 608,
        WaitDistributeAgain = 787
    }
}
