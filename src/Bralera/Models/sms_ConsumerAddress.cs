/*
 * Holds one consumer address and adds new ones. InsertReturnID writes the province, city and town
 * codes and names plus the address texts. It then reads back an ID and commits, all within one
 * transaction.
 */
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>An address of a consumer, the place a work order is served at (table sms_ConsumerAddress).</summary>
    public class sms_ConsumerAddress
    {
        public int ID { get; set; }
        public string ConsumerID { get; set; }
        public string Mobile { get; set; }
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
        public string DetailAddress { get; set; }
        public bool? IsActived { get; set; }
        /// <summary>
        /// InsertReturnID writes 0 here for every new address.
        /// </summary>
        public int? Deleted { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string ID = "ID";
            public const string Organize = "Organize";
            public const string BusinessMan = "BusinessMan";
            public const string IsTransfer = "IsTransfer";
            public const string TransferState = "TransferState";
            public const string TransferOldState = "TransferOldState";
    }
        public string Address { get; set; }
    }

    /// <summary>The addresses of consumers (table sms_ConsumerAddress); deleted marks removed ones.</summary>
    public class sms_ConsumerAddressService : ServiceBase<sms_ConsumerAddress>
    {
        /// <summary>Adds an address of the consumer (codes and names of each level); its new ID.</summary>
        public int InsertReturnID(string province, string provinceName, string city, string cityName, string town, string townName,
            string consumerId, string address, string detailAddress)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                // The placeholders follow the SQL column order, not the method's parameter order:
                // @0 is consumerId, @1 province, and so on up to @8 detailAddress, with @9 the
                // current time. The deleted column is fixed at 0, and columns such as Mobile, Zone
                // and Community are left unset.
                db.Sql("insert into sms_ConsumerAddress (ConsumerID,Province,ProvinceName,City,CityName,Town,TownName,Address,DetailAddress,deleted,CreateDate) "
                    + "values (@0,@1,@2,@3,@4,@5,@6,@7,@8,0,@9)",
                    consumerId, province, provinceName, city, cityName, town, townName, address, detailAddress, DateTime.Now).Execute();
                // The returned ID is the largest ID among all of this consumer's rows, read within
                // the same transaction. It is therefore the new row's ID only while that row holds
                // the highest ID for this consumer.
                var id = db.Sql("select max(ID) from sms_ConsumerAddress where ConsumerID=@0", consumerId).QuerySingle<int>();
                // Committing after the read keeps the insert and the lookup in one unit of work.
                db.Commit();
                return id;
            }
        }
    }
}
