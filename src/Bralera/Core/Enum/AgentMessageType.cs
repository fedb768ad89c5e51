namespace Bralera.Core.Enum
{
    /// <summary>Kinds of agent message (sys_WebMessage.OrderType; the Value of the sys_code list AgentMessageType).</summary>
    public enum AgentMessageType
    {
        /// <summary>A stock purchase (transfer application) to audit or audited.</summary>
        InStock = 1,
        /// <summary>A return or shipment out of stock.</summary>
        OutStock = 2,
        /// <summary>An organize (a new dealer) asks to join as an agent.</summary>
        RegAgent = 3
    }
}
