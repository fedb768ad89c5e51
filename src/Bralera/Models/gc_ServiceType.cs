namespace Bralera.Models
{
    /// <summary>The service types of project orders (gc_WorkOrder.ServiceType, sys_code values of type GCServiceType).</summary>
    public enum gc_ServiceType
    {
        INSTALLATION = 9,
        MAINTAIN = 10,
        EXCHANGE = 13,
        WITHDRAWAL = 16
    }
}
