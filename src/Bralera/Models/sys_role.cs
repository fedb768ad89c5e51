using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Roles and their menus (table sys_role).</summary>
    public class sys_roleService : ServiceBase
    {
        /// <summary>The app's third-level menus (columns) the user's roles give him.</summary>
        public List<dynamic> GetRoleMenuCloumnsThird(string userCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("distinct M.MenuCode,M.MenuName,M.URL,M.Sort")
                .From("sys_userRoleMap U join sys_roleMenuMap R on U.RoleCode=R.RoleCode join sys_menu M on R.MenuCode=M.MenuCode")
                .AndWhere("U.UserCode", userCode).AndWhere("M.MenuLevel", 3).OrderBy("M.Sort"));
        }
    }
}
