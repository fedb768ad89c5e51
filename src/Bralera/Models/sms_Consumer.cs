using System.Collections.Generic;
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer (customer) (table sms_Consumer); Deleted marks removed ones.</summary>
    public class sms_Consumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Tel { get; set; }
        public string Phone { get; set; }
        public string SpareMobile { get; set; }
        public string RVPerson { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Province { get; set; }
        public string ProvinceName { get; set; }
        public string City { get; set; }
        public string CityName { get; set; }
        public string Town { get; set; }
        public string TownName { get; set; }
        public string Zone { get; set; }
        public string ZoneName { get; set; }
        public string Community { get; set; }
        public string CommunityName { get; set; }
        public string Area { get; set; }
        public string DetailAddress { get; set; }
        public bool? Deleted { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatePerson { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string ConsumerID = "ConsumerID";
        }
    }

    /// <summary>Consumers (customers) of the agents and technicians (table sms_Consumer); Deleted marks removed ones.</summary>
    public class sms_ConsumerService : ServiceBase<sms_Consumer>
    {
        private static ParamInsert InsertOf(object model, params string[] skip)
        {
            var insert = ParamInsert.Instance();
            foreach (var prop in model.GetType().GetProperties())
                if (Array.IndexOf(skip, prop.Name) < 0 && prop.GetValue(model) != null)
                    insert.Column(prop.Name, prop.GetValue(model));
            return insert;
        }

        /// <summary>Saves a new consumer (db: the caller's unit of work, if any); the rows written.</summary>
        public int InsertConsumer(object db, sms_Consumer consumer, string remark)
        {
            return Insert(InsertOf(consumer));
        }

        /// <summary>Saves a consumer's address; its new ID.</summary>
        public int InsertInfo(sms_ConsumerAddress address)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var insert = InsertOf(address, "ID");
                var parameters = new List<object>();
                db.Execute(insert.ToSql("sms_ConsumerAddress", parameters), parameters);
                var id = db.Sql("select max(ID) from sms_ConsumerAddress where ConsumerID=@0", address.ConsumerID).QuerySingle<int>();
                db.Commit();
                return id;
            }
        }

        /// <summary>
        /// "1" when the consumer's cash coupon (code: its DealCode) may be used on the order: it
        /// exists, is his, is unused and not expired; else why not.
        /// </summary>
        public string GetCashcouponInfo(string consumerId, string workOrderId, string code)
        {
            var coupon = new sms_ClientCashCouponListService().GetDynamic(ParamQuery.Instance().AndWhere("DealCode", code ?? ""));
            if (coupon == null)
                return "代金券不存在";
            if (!string.IsNullOrEmpty((string)coupon.ConsumerID) && (string)coupon.ConsumerID != consumerId)
                return "代金券不属于该用户";
            if (Convert.ToInt32(coupon.IsUsed ?? 0) == 1)
                return "代金券已使用";
            if (coupon.EndDate != null && Convert.ToDateTime(coupon.EndDate) < DateTime.Now)
                return "代金券已过期";
            return "1";
        }

    }
}
