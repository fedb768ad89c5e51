using System.Collections.Generic;
using System.Dynamic;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>A province, city, district or street code (table sys_addressCode; pid is the parent's id).</summary>
    public class sys_addressCode
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pid { get; set; }
    }

    /// <summary>Province, city and district codes (table sys_addressCode).</summary>
    public class sys_addressCodeService : ServiceBase<sys_addressCode>
    {
        /// <summary>
        /// The codes of an address given by names (keys province, city, district, Zone), each level
        /// looked up under the one above (pid, 0 at the top) by its full name or, failing that, by
        /// the name it starts with. .Province, .City, .Town ("" where a level is not found) and
        /// .Zone (null then); null when the province is not found. db: the caller's unit of work.
        /// </summary>
        public dynamic GetAddressOnline(IDbContext db, Dictionary<string, string> names)
        {
            var own = db == null ? Db.Context() : null;
            try
            {
                string Find(string key, string pid)
                {
                    if (string.IsNullOrEmpty(pid) || !names.TryGetValue(key, out var name) || string.IsNullOrWhiteSpace(name))
                        return null;
                    name = name.Trim();
                    return (db ?? own).Sql("select top 1 id from sys_addressCode where pid=@0 and (name=@1 or name like @2) "
                        + "order by case when name=@1 then 0 else 1 end,id", pid, name, name + "%").QuerySingle<string>();
                }
                var province = Find("province", "0");
                if (province == null)
                    return null;
                dynamic result = new ExpandoObject();
                result.Province = province;
                result.City = Find("city", province) ?? "";
                result.Town = Find("district", (string)result.City) ?? "";
                result.Zone = Find("Zone", (string)result.Town);
                return result;
            }
            finally
            {
                own?.Dispose();
            }
        }
        /// <summary>
        /// The ids of "province,city,district" names, each looked up under the one before (pid;
        /// 0 at the top). Null when a name is missing or unknown.
        /// </summary>
        public Address GetAddress(string names)
        {
            var parts = (names ?? "").Split(',');
            if (parts.Length != 3)
                return null;
            var ids = new string[3];
            object parent = "0";
            for (int i = 0; i < 3; i++)
            {
                ids[i] = GetField<string>(ParamQuery.Instance().Select("id").AndWhere("pid", parent).AndWhere("name", parts[i].Trim()));
                if (string.IsNullOrEmpty(ids[i]))
                    return null;
                parent = ids[i];
            }
            return new Address { Province = ids[0], City = ids[1], Town = ids[2] };
        }

        /// <summary>The name of an address code; "" when the code is unknown.</summary>
        public string GetZoneText(string code)
        {
            return GetField<string>(ParamQuery.Instance().Select("name").AndWhere("id", code ?? "")) ?? "";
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
