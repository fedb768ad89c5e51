using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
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
        /// .Zone (null then), with .ProvinceName, .CityName, .TownName; null when the province is not found. db: the caller's unit of work.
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
                // the names as stored, for callers that build the full address text
                string Name(string id) => string.IsNullOrEmpty(id) ? "" : (db ?? own).Sql("select name from sys_addressCode where id=@0", id).QuerySingle<string>();
                result.ProvinceName = Name(province);
                result.CityName = Name((string)result.City);
                result.TownName = Name((string)result.Town);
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

        /// <summary>
        /// Provinces with their cities and districts as the mui picker takes them: [{value, text,
        /// children: [{value, text, children: [{value, text}]}]}], by code.
        /// </summary>
        public List<object> GetMuiPickerAddress()
        {
            return Picker(null);
        }

        /// <summary>As GetMuiPickerAddress, for the province of Fujian alone.</summary>
        public List<object> GetMuiPickerAddressToFujian()
        {
            return Picker("福建");
        }

        private List<object> Picker(string province)
        {
            var children = GetModelList(ParamQuery.Instance().Select("id,name,pid").OrderBy("id")).ToLookup(a => a.pid ?? "");
            List<object> Level(string pid, int depth) => children[pid]
                .Where(a => depth > 0 || province == null || (a.name ?? "").StartsWith(province))
                .Select(a => depth == 2 ? (object)new { value = a.id, text = a.name }
                    : new { value = a.id, text = a.name, children = Level(a.id, depth + 1) })
                .ToList();
            return Level("0", 0);
        }

        private static string Find(IDbContext db, string parent, Dictionary<string, string> names, string key)
        {
            if (!names.TryGetValue(key, out var name) || string.IsNullOrWhiteSpace(name))
                return null;
            name = name.Trim();
            return db.Sql("select id from sys_addressCode where pid=@0 and (name=@1 or name like @2) order by case when name=@1 then 0 else 1 end, id", parent, name, name + "%").QuerySingle<string>();
        }
        /// <summary>The name of an area code; "" when unknown.</summary>
        public string GetZoneText(string id)
        {
            return GetField<string>(ParamQuery.Instance().Select("name").AndWhere("id", id ?? "")) ?? "";
        }
    }
}
