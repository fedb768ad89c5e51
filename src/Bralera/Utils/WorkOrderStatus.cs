namespace Bralera.Utils
{
    /// <summary>Statuses (sys_code codes) of an order still in a technician's hands.</summary>
    public static class WorkOrderStatus
    {
        /// <summary>Assigned, not yet done.</summary>
        public const int PENDING = 608;
        public const int REFUSE = 1596;
        /// <summary>Sent back to the station.</summary>
        public const int BACK = 713;
    }
}
