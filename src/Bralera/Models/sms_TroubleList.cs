using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A common trouble of a brand and category with its remedy, and the votes it got (table sms_TroubleList).</summary>
    public class sms_TroubleList
    {
        public int id { get; set; }
        public string Brand { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public int IsGood { get; set; }
        public int IsNoGood { get; set; }
    }

    public class sms_TroubleListService : ServiceBase<sms_TroubleList>
    {
    }
}
