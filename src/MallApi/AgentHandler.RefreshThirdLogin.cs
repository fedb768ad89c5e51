/*
 * Refreshes an agent's third-party login details from a JSON body carrying a token. The token is
 * resolved to an access record whose WorkerCode selects an enabled user. That user's organization
 * decides the branch. An organization with a level makes the user an agent with credit details.
 * Otherwise the user is marked a saler. The enriched user record then goes to
 * GetDataForLoginAgent, and an unresolved token gets a failure reply.
 */
using Newtonsoft.Json.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using System.Net;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.IO;
using Newtonsoft.Json;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {

        #region 网点更新新  三方登陆信息

            public void RefreshThirdLogin(HttpContext context)

        {
            // Reads the whole request body; an empty body leads to no reply from this method.
            using (StreamReader sr = new StreamReader(context.Request.InputStream))
            {
                string postdata = sr.ReadToEnd();
                if (!string.IsNullOrEmpty(postdata))
                {
                    JObject postDataObj = JsonConvert.DeserializeObject<JObject>(postdata);
                    // A missing "token" field becomes an empty string, which is still used in the
                    // lookup.
                    string token = postDataObj["token"] != null ? postDataObj["token"].ToString() : "";
                    dynamic accessInfo = new AccessTokenService().GetDynamic(ParamQuery.Instance().Select(" * ").AndWhere("token", token));
                    if (accessInfo != null && !string.IsNullOrEmpty(accessInfo.WorkerCode))
                    {
                        // The query adds a constant Userlevel column 'sale', which both branches
                        // below overwrite.
                        dynamic userInfo = new sys_userService().GetDynamic(ParamQuery.Instance().Select(" *,'sale' as Userlevel ").AndWhere("IsEnable","1").AndWhere("UserCode", accessInfo.WorkerCode));
                        sys_organize orgItem = new sys_organizeService().GetModel(ParamQuery.Instance().AndWhere("OrganizeCode",userInfo.OrganizeCode));
                        // A non-empty OrganizeLevel marks the user as an agent; a missing
                        // organization or an empty level falls to the saler branch.
                        if (orgItem != null && !string.IsNullOrEmpty(orgItem.OrganizeLevel))
                        {
                            string levelName= new sys_codeService().GetCodeByValueImport(orgItem.OrganizeLevel, "NetPointLevel");
                            userInfo.RoleName = levelName;
                            userInfo.OrganizeName = orgItem.OrganizeName;
                            // Credit figures come from the warehouse linked to the organization
                            // through sys_warehouseOrganizeMap.
                            dynamic warehouseItem = new sys_warehouseService().GetDynamic(ParamQuery.Instance().Select("MoneyLimited,UsedLimited").From(" sys_warehouse a left join sys_warehouseOrganizeMap b on a.WarehouseCode = b.WarehouseCode  ").AndWhere("b.OrganizeCode", orgItem.OrganizeCode));
                            if (warehouseItem != null)
                            {
                                decimal totalMoney = warehouseItem.MoneyLimited ?? 0;
                                decimal userMoney = warehouseItem.UsedLimited??0;
                                // Example: MoneyLimited 1000 and UsedLimited 300 give
                                // "信用额度:1000,剩余:700"; a limit of zero or less leaves the
                                // description empty.
                                userInfo.Description = warehouseItem.MoneyLimited > 0 ? "信用额度:" + warehouseItem.MoneyLimited + ",剩余:" + (totalMoney - userMoney) : "";
                            }
                            userInfo.Userlevel = "agent";
                        }
                         
                        else
                        {
                            // The saler role name is the code text for the user's PositionCode
                            // rather than a network-point level.
                            userInfo.RoleName = new sys_codeService().GetTextByCode(userInfo.PositionCode);
                            userInfo.OrganizeName = orgItem == null ? "" : orgItem.OrganizeName;
                            userInfo.Description = "";
                            userInfo.Userlevel = "saler";
                        }
                        // The enriched user record and the request context are handed on to build
                        // the login response.
                        GetDataForLoginAgent(userInfo,"",context);
                    }
                    else
                    {
                        // Covers both an unknown token and a token record with an empty
                        // WorkerCode.
                        APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
