using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer (customer) of the agents and technicians (table sms_Consumer); Deleted marks removed ones;
    /// his addresses are sms_ConsumerAddress rows.</summary>
    public class sms_Consumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
    }

    public class sms_ConsumerService : ServiceBase<sms_Consumer>
    {
        /// <summary>
        /// The ConsumerID of the (not deleted) consumer with this mobile; a consumer not there yet
        /// is created (ConsumerID KHyymmdd#####) with the address as his first address. "" when
        /// the mobile is empty.
        /// </summary>
        public string IsExsitMobileAddConsumer(string mobile, string name, string province, string city, string area, string address, string organize, string organizeName)
        {
            if (string.IsNullOrWhiteSpace(mobile))
                return "";
            var consumer = GetModel(ParamQuery.Instance().Select("ConsumerID").AndWhere("Mobile", mobile).AndWhere("Deleted", 0).OrderBy("CreateDate"));
            if (consumer != null)
                return consumer.ConsumerID;
            var consumerID = StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
            var now = DateTime.Now;
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("insert into sms_Consumer (ConsumerID,Name,Mobile,Province,City,Area,DetailAddress,Organize,OrganizeName,Deleted,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10)",
                    consumerID, name, mobile, province, city, area, address, organize, organizeName, 0, now).Execute();
                db.Sql("insert into sms_ConsumerAddress (ConsumerID,Name,Mobile,Province,City,Area,DetailAddress,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7)",
                    consumerID, name, mobile, province, city, area, address, now).Execute();
                db.Commit();
            }
            return consumerID;
        }
    }
}
