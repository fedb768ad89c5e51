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
    }
}
