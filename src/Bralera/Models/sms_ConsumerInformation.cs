using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which numbers and accounts reach a consumer (table sms_ConsumerInformation), by source.</summary>
    public class sms_ConsumerInformationService : ServiceBase
    {
        /// <summary>
        /// After an answered call to the number: relates it to every consumer who has it as a phone
        /// number and is not related to it yet (Source "call"). The relations added.
        /// </summary>
        public int SetConsumerRalation(string mobile)
        {
            if (string.IsNullOrEmpty(mobile))
                return 0;
            using (var db = Db.Context())
                return db.Sql("insert into sms_ConsumerInformation (ConsumerID,Mobile,Source,Name,CreateDate) "
                    + "select ConsumerID,@0,'call',Name,@1 from sms_Consumer where (Mobile=@0 or Tel=@0 or Phone=@0 or SpareMobile=@0) "
                    + "and ConsumerID not in (select ConsumerID from sms_ConsumerInformation where Mobile=@0)", mobile, DateTime.Now).Execute();
        }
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
