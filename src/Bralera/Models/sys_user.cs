using Bralera.Core;
using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>A system (back-office) user (table sys_user).</summary>
    public class sys_user
    {
        public string UserCode { get; set; }
        public string UserMobile { get; set; }
        public string OrganizeCode { get; set; }
        /// <summary>The user sees only the consumers he handles himself.</summary>
        public bool? IsSelfView { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public string MicroOpenID { get; set; }
    }

    public class sys_userService : ServiceBase<sys_user>
    {
        /// <summary>The users of an organize: value (UserCode) and text (UserName).</summary>
        public List<dynamic> GetUserListByOrganizeCode(string organizeCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("UserCode as value,UserName as text").AndWhere("OrganizeCode", organizeCode).OrderBy("UserCode"));
        }
    }
}
