namespace Bralera.Core.Enum
{
    /// <summary>sms_AgentCommission.CommissionType: what a commission was earned on.</summary>
    public static class CommissionType
    {
        /// <summary>A lower dealer's stock purchase (psi_transfersapply).</summary>
        public const string InStock = "01";
        /// <summary>A retail sale (psi_retailsales).</summary>
        public const string Sale = "02";
        /// <summary>A recommended dealer.</summary>
        public const string Recomand = "03";
    }
}
