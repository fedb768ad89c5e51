using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// An agent level (table sms_AgentStandard): its name, what joining costs (BuyingPrice), the
    /// prize the recommender earns (RecommendPrize), its price list (GUID) and order (OrderNum).
    /// </summary>
    public class sms_AgentStandard
    {
        public string GUID { get; set; }
        public string OrganizeCode { get; set; }
        public string OrganizeLevel { get; set; }
        public string OrganizeLevelName { get; set; }
        public decimal? BuyingPrice { get; set; }
        public decimal? RecommendPrize { get; set; }
        public int? OrderNum { get; set; }
    }

    public class sms_AgentStandardService : ServiceBase<sms_AgentStandard>
    {
    }
}
