namespace Bralera.Models
{
    /// <summary>Work order statuses that end the order's normal course (sms_WorkOrder.Status).</summary>
    public enum WorkOrder_StatusEnum
    {
        /// <summary>Withdrawn (cancelled); no longer taken up.</summary>
        repair = 788
    }
}
