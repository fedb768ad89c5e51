namespace Bralera.Models
{
    /// <summary>The sys_code ParentCode of the main code lists.</summary>
    public enum MainCodeType_Enum
    {
        /// <summary>The current state of a device.</summary>
        当前设备状态 = 619
    }
}
