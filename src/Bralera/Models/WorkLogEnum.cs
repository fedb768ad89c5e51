namespace Bralera.Models
{
    /// <summary>What a line of a work order's history (sms_serviceLog.ServiceStatus) records besides a status.</summary>
    public enum WorkLogEnum
    {
        /// <summary>The order was urged.</summary>
        催单 = 1
    }
}
