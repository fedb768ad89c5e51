using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>A delete/reject notice pushed by the Kingdee ERP.</summary>
    public class sms_DeleteOrderKingdee
    {
        public string OrderType { get; set; }
        public string OperateType { get; set; }
        public List<string> Ids { get; set; }
    }
}
