namespace Bralera.Models
{
    /// <summary>Stages of the service on a work order (sms_WorkOrder.Status, sms_serviceLog.ServiceStatus).</summary>
    public enum ServiceStatus
    {
        /// <summary>Open from the start again, awaiting dispatch.</summary>
        开始 = 608,
        /// <summary>Closed.</summary>
        完结 = 609
    }
}
