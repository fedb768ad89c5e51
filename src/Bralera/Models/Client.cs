/*
 * Holds the shape of a Client row and a service that finds a member by mobile and adds new members
 * with an explicit column list, reading back the new key afterwards.
 */
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A member account of the members' mini program (table Client).</summary>
    public class Client
    {
        public int ID { get; set; }
        public string OpenID { get; set; }
        public string Name { get; set; }
        public string Pic { get; set; }
        public string Mobile { get; set; }
        public int UserType { get; set; }
        public string Pass { get; set; }
        public string GUID { get; set; }
        public DateTime RegTime { get; set; }
        public int JiFen { get; set; }
    }

    public class ClientService : ServiceBase<Client>
    {
        /// <summary>The member with this mobile, or null.</summary>
        public Client ClientDetail(string mobile)
        {
            return GetModel(ParamQuery.Instance().AndWhere("Mobile", mobile));
        }

        /// <summary>Adds the member; returns his new ID.</summary>
        public int InsertClient(Client client)
        {
            using (var db = Db.Context())
            {
                // ID is not among the columns; every other property is written as given, including
                // a JiFen of zero and the RegTime.
                db.Insert("Client").Column("OpenID", client.OpenID).Column("Name", client.Name).Column("Pic", client.Pic)
                    .Column("Mobile", client.Mobile).Column("UserType", client.UserType).Column("Pass", client.Pass)
                    .Column("GUID", client.GUID).Column("RegTime", client.RegTime).Column("JiFen", client.JiFen).Execute();
                // Runs as a second command on the same context; QuerySingle<int> takes the first
                // column, and a null becomes 0 through RowMapper.
                return db.Sql("select SCOPE_IDENTITY()").QuerySingle<int>();
            }
        }
    }
}
