namespace Bralera.Models
{
    /// <summary>Service types (sys_code codes) of the appliance work orders.</summary>
    public enum WOrkServiceType
    {
        AirConditioningInstallation = 1101,
        AirConditioningOtherRepair = 1102,
        RefrigeratorInstallation = 1103,
        RefrigeratorOtherRepair = 1104,
        AirInstall = 1105
    }
}
