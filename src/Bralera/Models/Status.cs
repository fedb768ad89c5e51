namespace Bralera.Models
{
    /// <summary>Work-order statuses (sys_code codes) of a visit.</summary>
    public enum Status
    {
        DoorReadyToVisit = 613,
        OrderHanging = 614
    }
}
