namespace Bralera.Core.Enum
{
    /// <summary>The agents' mini-program pages an agent message opens ({0}: what the message is about).</summary>
    public static class AgentMicroPath
    {
        /// <summary>The audit of an organize's application ({0}: its organize code).</summary>
        public const string RegAgent = "pages/agent/regAudit?OrganizeCode={0}";
        /// <summary>{0} the bill, {1} the applicant.</summary>
        public const string InStock = "pages/stock/instockDetail?billno={0}&mobile={1}";
        /// <summary>{0} the bill, {1} the applicant or warehouse.</summary>
        public const string OutStock = "pages/stock/outstockDetail?billno={0}&mobile={1}";
    }
}
