using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Province, city and district codes (table sys_addressCode).</summary>
    public class sys_addressCodeService : ServiceBase
    {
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
    }
}
