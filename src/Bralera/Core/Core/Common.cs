namespace Bralera.Core.Core
{
    /// <summary>Setting codes and defaults the work orders use.</summary>
    public static class Common
    {
        /// <summary>sys_config code of the allowed check-in distance (metres).</summary>
        public const string LoactionDistance = "LoactionDistance";
        /// <summary>Hours an order may take when it names no limit of its own.</summary>
        public const int WorkOrderUsedTime = 48;
    }
}
