namespace Bralera.Models
{
    /// <summary>Statuses of a work order (sms_WorkOrder.Status).</summary>
    public enum OrderStatus
    {
        /// <summary>Received, not yet dispatched.</summary>
        未派 = 608,
        已完成 = 616
    }
}
