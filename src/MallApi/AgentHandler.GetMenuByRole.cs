/*
 * Answers the agent menu request for the current worker. It confirms an enabled user record, reads
 * one role mapping for that user, and loads the enabled Agent menu codes permitted to that role.
 * The rows are grouped into top-level entries, each carrying its children, child picture paths are
 * rewritten, and the tree is returned as JSON. A missing user or role ends with a failure response
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Models;
using System.Net;
using Bralera.Core;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 代理人
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 根据角色获取菜单
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        public void GetMenuByRole(HttpContext context, SecureWorker user)
        {
            #region 菜单
            sys_userService sys_UserService = new sys_userService();
            // Only the UserCode column is selected; a disabled or unknown worker yields null and
            // reaches the failure branch at the end.
            sys_user sys_User = sys_UserService.GetModel(ParamQuery.Instance().Select("UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            if (sys_User != null && !string.IsNullOrEmpty(sys_User.UserCode))
            {
                sys_userRoleMapService sys_UserRoleMapService = new sys_userRoleMapService();
                // Only the RoleCode of the single returned mapping row filters the menu query
                // below.
                dynamic ParentCode = sys_UserRoleMapService.GetDynamic(ParamQuery.Instance().Select("RoleCode").AndWhere("UserCode", sys_User.UserCode));
                if (ParentCode == null)
                {
                    APIUtility.AjaxFail("0", "该用户未设置角色!", HttpStatusCode.MethodNotAllowed, context);
                }
                else
                {
                    //获取左侧菜单列表，某角色下的菜单列表
                    List<dynamic> MenuList = sys_UserRoleMapService.GetDynamicList(ParamQuery.Instance().OrderBy("A.ParentCode asc ,A.Seq asc").Select("isnull(A.PicUrl,'') as PicUrl,D.Code as ParentCode,A.Text as MenuName,case when B.PermissionCode is null then 0 else 1 end as MenuState,case when A.ParentCode='' then A.Code else  A.Description end as MenuUrl")
                                                                                  .From("(SELECT * FROM sys_code where CodeType='Agent' and IsEnable='1') A left join sys_rolePermissionMap B on B.PermissionCode = A.Code left join sys_menu C on A.Code = C.MenuCode left join (SELECT * FROM sys_code where CodeType='Agent' and IsEnable='1') D on A.ParentCode=D.Code").AndWhere("B.RoleCode", ParentCode.RoleCode));

                    //第一级菜单
                    List<dynamic> MenuResult = new List<dynamic>();
                    // Top-level rows have no parent in the self-join, so D.Code comes back null;
                    // an empty value is also accepted.
                    MenuResult = MenuList.Where(p => p.ParentCode == "" || p.ParentCode == null).ToList();
                    // For a top-level row, MenuUrl holds its own code, so a top-level code of M01
                    // collects every row whose ParentCode is M01.
                    foreach (var Menu in MenuResult)
                    {
                        //为第一级菜单添加子菜单属性
                        Menu.ChildernMenuList = MenuList.Where(p => p.ParentCode == Menu.MenuUrl).ToList();

                        foreach (dynamic item in Menu.ChildernMenuList)
                        {
                            //子菜单图片
                            if (String.IsNullOrEmpty(item.PicUrl) == false)
                            {
                                // Only child icons are rewritten: the "/Upload" prefix is replaced
                                // with the ProductImg setting, and top-level icons stay as stored.
                                item.PicUrl = item.PicUrl.Replace("/Upload", ZConfig.GetConfigString("ProductImg"));
                            }
                        }
                    }
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(MenuResult), "操作成功", context);
                }
            }
            else
            {
                APIUtility.AjaxFail("0", "用户信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
            #endregion
        }
       
    }
}
