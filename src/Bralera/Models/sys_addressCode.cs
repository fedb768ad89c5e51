using System.Collections.Generic;
using System.Dynamic;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>Province, city, district and street codes (table sys_addressCode; pid = the code one level up, "0" above the provinces).</summary>
    public class sys_addressCode
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pid { get; set; }
    }

    public class sys_addressCodeService : ServiceBase<sys_addressCode>
    {
        /// <summary>
        /// The codes of an address given by names (keys province, city, district, Zone): Province,
        /// City, Town ("" where a level is not found) and Zone (null when not found); each name
        /// matches exactly or as the start of a name under the level above. Null when the province
        /// is unknown. db (optional) is the caller's context.
        /// </summary>
        public dynamic GetAddressOnline(IDbContext db, Dictionary<string, string> names)
        {
            var own = db == null;
            db = db ?? Db.Context();
            try
            {
                var province = Find(db, "0", names, "province");
                if (province == null)
                    return null;
                dynamic result = new ExpandoObject();
                result.Province = province;
                string city = Find(db, province, names, "city"), town = city == null ? null : Find(db, city, names, "district");
                result.City = city ?? "";
                result.Town = town ?? "";
                result.Zone = town == null ? null : Find(db, town, names, "Zone");
                return result;
            }
            finally
            {
                if (own)
                    db.Dispose();
            }
        }

        private static string Find(IDbContext db, string parent, Dictionary<string, string> names, string key)
        {
            if (!names.TryGetValue(key, out var name) || string.IsNullOrWhiteSpace(name))
                return null;
            name = name.Trim();
            return db.Sql("select id from sys_addressCode where pid=@0 and (name=@1 or name like @2) order by case when name=@1 then 0 else 1 end, id", parent, name, name + "%").QuerySingle<string>();
        }
    }
}
