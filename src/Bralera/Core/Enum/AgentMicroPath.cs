namespace Bralera.Core.Enum
{
    /// <summary>The agents' mini-program pages an agent message opens ({0}: what the message is about).</summary>
    public static class AgentMicroPath
    {
        /// <summary>The audit of an organize's application ({0}: its organize code).</summary>
        public const string RegAgent = "pages/agent/regAudit?OrganizeCode={0}";
    }
}
