using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which industries (sms_materialType) and their kinds a user works in (table sys_userUniversalMap: UserCode, Type, Code).</summary>
    public class sys_userUniversalMapService : ServiceBase
    {
        /// <summary>The user's industry kinds: value (the industry), its Name, the kind's Code and Name, and Count of the consumers he entered in that kind; grouped by value.</summary>
        public List<dynamic> GetUserUniversalMap(string userCode)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.Type as value,T.MaterialTypeName as text,A.Code,K.MaterialTypeName as Name,"
                    + "(select count(*) from sms_Consumer C where C.CreatePerson=A.UserCode and C.InterestedCategoriesCode=A.Code) as Count")
                .From("sys_userUniversalMap A left join sms_materialType T on T.MaterialType=A.Type left join sms_materialType K on K.MaterialType=A.Code")
                .AndWhere("A.UserCode", userCode ?? "").OrderBy("A.Type,A.Code"));
        }
    }
}
