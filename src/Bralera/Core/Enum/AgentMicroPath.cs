namespace Bralera.Core.Enum
{
    /// <summary>The agents' mini-program pages a message opens (String.Format templates).</summary>
    public static class AgentMicroPath
    {
        /// <summary>{0} the bill, {1} the applicant.</summary>
        public const string InStock = "pages/stock/instockDetail?billno={0}&mobile={1}";
        /// <summary>{0} the bill, {1} the applicant or warehouse.</summary>
        public const string OutStock = "pages/stock/outstockDetail?billno={0}&mobile={1}";
        /// <summary>{0} the applying organize.</summary>
        public const string RegAgent = "pages/apply/audit?organizecode={0}";
    }
}
