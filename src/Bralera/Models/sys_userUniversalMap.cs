using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The organizations (sales companies) a user may work for (table sys_userUniversalMap).</summary>
    public class sys_userUniversalMapService : ServiceBase
    {
        /// <summary>The user's organizations with their names.</summary>
        public List<dynamic> GetUserUniversalMap(string userCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("A.OrganizeCode,O.OrganizeName")
                .From("sys_userUniversalMap A left join sys_organize O on A.OrganizeCode=O.OrganizeCode").AndWhere("A.UserCode", userCode));
        }

        /// <summary>As GetUserUniversalMap, names matching keywords, within organizeCode when given.</summary>
        public List<dynamic> GetUserUniversalMapByKeywords(string userCode, string keywords, string organizeCode)
        {
            var query = ParamQuery.Instance().Select("A.OrganizeCode,O.OrganizeName")
                .From("sys_userUniversalMap A left join sys_organize O on A.OrganizeCode=O.OrganizeCode").AndWhere("A.UserCode", userCode);
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("O.OrganizeName", keywords, Cp.Like);
            if (!string.IsNullOrEmpty(organizeCode))
                query.AndWhere("A.OrganizeCode", organizeCode, Cp.StartWith);
            return GetDynamicList(query);
        }
    }
}
