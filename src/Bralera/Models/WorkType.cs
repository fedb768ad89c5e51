namespace Bralera.Models
{
    /// <summary>The service types (sys_code ServiceType codes) a mall after-sales request becomes.</summary>
    public enum WorkType
    {
        /// <summary>A fault in use: a repair.</summary>
        使用故障 = 118,
        /// <summary>Trade-in: the new machine is installed.</summary>
        以旧换新 = 116,
        /// <summary>Showing the consumer his machine: a maintenance visit.</summary>
        用户培训 = 117
    }
}
