using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A dealer's commission account (table sms_AgentAccount): what he can draw, what waits to be paid, what was paid.</summary>
    public class sms_AgentAccount
    {
        public string OrganizeCode { get; set; }
        public decimal? CanDrawMoneySum { get; set; }
        public decimal? PrepareDrawMoneySum { get; set; }
        public decimal? AlreadyDrawMoneySum { get; set; }
    }

    public class sms_AgentAccountService : ServiceBase<sms_AgentAccount>
    {
    }
}
