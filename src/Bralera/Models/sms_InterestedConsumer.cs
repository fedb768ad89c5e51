using System;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>A consumer a seller met who may buy (table sms_InterestedConsumer; the same ConsumerID as in sms_Consumer).</summary>
    public class sms_InterestedConsumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Organize { get; set; }
    }

    public class sms_InterestedConsumerService : ServiceBase<sms_InterestedConsumer>
    {
        /// <summary>
        /// A seller changes an interested consumer of the organize (body ConsumerID, Name, Mobile, Tel, Remark, Tags, Designer, InterestedDegree,
        /// InterestedCategoriesCode/Text). 1 when changed; -1 when he was already moved on to the customer file (IsTransfer), -2 / -3 when his
        /// Mobile / Tel is another customer's of the organize.
        /// </summary>
        public int EditCustomerBySeller(string json, string organizeCode, string userCode)
        {
            var body = JObject.Parse(json);
            string Text(string name) => (string)body[name] ?? "";
            using (var db = Db.Context().UseTransaction(true))
            {
                if (db.Sql("select count(*) from sms_ConsumerAddress where ConsumerID=@0 and IsTransfer=1", Text("ConsumerID")).QuerySingle<int>() > 0)
                    return -1;
                bool Taken(string phone) => phone.Length > 0 && db.Sql("select count(*) from sms_Consumer where (Mobile=@0 or Tel=@0) and Organize=@1 and ConsumerID<>@2 and Deleted=0",
                    phone, organizeCode, Text("ConsumerID")).QuerySingle<int>() > 0;
                if (Taken(Text("Mobile")))
                    return -2;
                if (Taken(Text("Tel")))
                    return -3;
                var rows = db.Sql("update sms_InterestedConsumer set Name=@0,Mobile=@1,Tel=@2,Remark=@3,Tags=@4,Designer=@5,InterestedDegree=@6,InterestedCategoriesCode=@7,InterestedCategoriesText=@8,UpdatePerson=@9,UpdateDate=@10 "
                    + "where ConsumerID=@11 and Organize=@12",
                    Text("Name"), Text("Mobile"), Text("Tel"), Text("Remark"), Text("Tags"), Text("Designer"), Text("InterestedDegree"), Text("InterestedCategoriesCode"),
                    Text("InterestedCategoriesText"), userCode, DateTime.Now, Text("ConsumerID"), organizeCode).Execute();
                db.Sql("update sms_Consumer set Name=@0,Mobile=@1,Tel=@2,Remark=@3,InterestedDegree=@4,UpdatePerson=@5,UpdateDate=@6 where ConsumerID=@7 and Organize=@8",
                    Text("Name"), Text("Mobile"), Text("Tel"), Text("Remark"), Text("InterestedDegree"), userCode, DateTime.Now, Text("ConsumerID"), organizeCode).Execute();
                db.Commit();
                return rows;
            }
        }

        /// <summary>
        /// A seller records a maintenance visit (sms_maintainLog: body ConsumerID, ConsumerAddressID,
        /// IndustryType, Content, Tags, NextMaintainTime) of a consumer of the organize; "" when
        /// recorded, else why not.
        /// </summary>
        public string AddConsumerMaintain(string json, string organizeCode, string userCode, string userName)
        {
            var body = JObject.Parse(json);
            string Text(string name) => (string)body[name] ?? "";
            using (var db = Db.Context())
            {
                if (db.Sql("select count(*) from sms_Consumer where ConsumerID=@0 and Deleted=0", Text("ConsumerID")).QuerySingle<int>() == 0)
                    return "客户不存在!";
                var next = Text("NextMaintainTime");
                db.Sql("insert into sms_maintainLog (ConsumerID,ConsumerAddressID,IndustryType,Type,Tags,Content,NextMaintainTime,ReviewStatus,OperateOrgnaize,CreatePerson,CreatePersonName,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,'619',@7,@8,@9,@10)",
                    Text("ConsumerID"), string.IsNullOrEmpty(Text("ConsumerAddressID")) ? (int?)null : Convert.ToInt32(Text("ConsumerAddressID")), Text("IndustryType"), Text("Type"), Text("Tags"),
                    Text("Content"), string.IsNullOrEmpty(next) ? (DateTime?)null : Convert.ToDateTime(next), organizeCode, userCode, userName, DateTime.Now).Execute();
            }
            return "";
        }
    }
}
