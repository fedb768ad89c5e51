/*
 * Declares the row type for table sms_ConsumerVisitor and its service, which declares no members,
 * so every operation on visitors comes from the generic ServiceBase.
 */
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A visitor registered on a consumer's account (table sms_ConsumerVisitor).</summary>
    public class sms_ConsumerVisitor
    {
        public int ID { get; set; }
        public string NickName { get; set; }
        public string MicroOpenID { get; set; }
        public string ConsumerID { get; set; }
        public string Mobile { get; set; }
    }

    public class sms_ConsumerVisitorService : ServiceBase<sms_ConsumerVisitor>
    {
    }
}
