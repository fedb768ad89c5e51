namespace Bralera.Core.Enum
{
    /// <summary>The kind of a message sent to a dealer (sys_WebMessage.MessageType).</summary>
    public enum AgentMessageType
    {
        /// <summary>A stock purchase (transfer application) to audit or audited.</summary>
        InStock = 1,
        /// <summary>A return or shipment out of stock.</summary>
        OutStock = 2,
        /// <summary>A new dealer applies to join.</summary>
        RegAgent = 3
    }
}
