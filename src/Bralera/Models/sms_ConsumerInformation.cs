using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The mobiles and WeChat identities of each consumer, per channel (table sms_ConsumerInformation).</summary>
    public class sms_ConsumerInformationService : ServiceBase
    {
        /// <summary>
        /// Records that the consumer uses this mobile on this channel (e.g. "micro") with this openid,
        /// nickname and unionid: updates his row of mobile and channel, or adds one. Nothing without
        /// a consumer or a mobile.
        /// </summary>
        public int AddMobileRelation(string consumerID, string mobile, string type, string openID, string name, string unionID)
        {
            if (string.IsNullOrEmpty(consumerID) || string.IsNullOrEmpty(mobile))
                return 0;
            var n = Update(ParamUpdate.Instance().Column("OpenID", openID).Column("NickName", name).Column("UnionID", unionID)
                .Column("UpdateDate", DateTime.Now)
                .AndWhere("ConsumerID", consumerID).AndWhere("Mobile", mobile).AndWhere("Type", type));
            if (n > 0)
                return n;
            return Insert(ParamInsert.Instance().Column("ConsumerID", consumerID).Column("Mobile", mobile).Column("Type", type)
                .Column("OpenID", openID).Column("NickName", name).Column("UnionID", unionID)
                .Column("CreateDate", DateTime.Now).Column("UpdateDate", DateTime.Now));
        }
    }
}
