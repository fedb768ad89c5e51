namespace Bralera.Core.Enum
{
    /// <summary>Kinds of agent message (sys_WebMessage.OrderType; the Value of the sys_code list AgentMessageType).</summary>
    public enum AgentMessageType
    {
        /// <summary>An organize asks to join as an agent.</summary>
        RegAgent = 1
    }
}
