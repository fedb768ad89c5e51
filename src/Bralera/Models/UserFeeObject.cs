namespace Bralera.Models
{
    /// <summary>An item of what a consumer pays for a work order (an element of sms_WorkOrder.UserFeeJson).</summary>
    public class UserFeeObject
    {
        public string FeeItemName { get; set; }
        public string FeeNum { get; set; }
    }
}
