/*
 * Handles a third-party login posted as a JSON body and keys the account on the "mobile" field. An
 * enabled user whose UserCode equals that mobile is enriched with organisation, role and
 * credit-limit details, and its stored MicroOpenID is updated when an openid is sent. Otherwise a
 * clerk record is inserted and a minimal dynamic user is built. Both paths finish by passing the
 * user object and the context to GetDataForLoginAgent.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using Bralera.Models;
using Bralera.Core;
using Bralera.Web.WebAPI.API;
using System.IO;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 第三方登陆
        /// </summary>
        /// <param name="context"></param>
        public void ThirdLogin(HttpContext context)
        {
            using (StreamReader sr = new StreamReader(context.Request.InputStream))
            {
                string requestStr = sr.ReadToEnd();
                // An empty body skips everything, so no response is written.
                if (!string.IsNullOrEmpty(requestStr))
                {
                    // Each field below falls back to an empty string when its key is absent.
                    JObject paramsJarr = JsonConvert.DeserializeObject<JObject>(requestStr);
                    string mobile = paramsJarr["mobile"] != null ? paramsJarr["mobile"].ToString() : "";
                    string password = paramsJarr["password"] != null ? paramsJarr["password"].ToString() : "";
                    string createTime = paramsJarr["createtime"] != null ? paramsJarr["createtime"].ToString() : "";
                    string openId = paramsJarr["openid"] != null ? paramsJarr["openid"].ToString() : "";
                    string name = paramsJarr["name"] != null ? paramsJarr["name"].ToString() : "";
                    string headImg = paramsJarr["headimg"] != null ? paramsJarr["headimg"].ToString() : "";
                    string unionid = paramsJarr["unionid"] != null ? paramsJarr["unionid"].ToString() : "";
                    if (string.IsNullOrEmpty(mobile))
                    {
                        // Replies with code "0" and HTTP 405, and the return stops any lookup or
                        // insert.
                        Bralera.Utils.APIUtility.AjaxFail("0", "号码不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                    // The literal 'sale' column gives every row a Userlevel, which both branches
                    // below overwrite. Only enabled users ("1") match.
                    var info = new sys_userService().GetDynamic(ParamQuery.Instance()
                                            .Select(" *,'sale' as Userlevel ")
                                            .AndWhere(sys_user._.IsEnable, "1")//1启用
                                            .AndWhere(sys_user._.UserCode, mobile), true);
                    // A null result and a row with an empty UserCode both fall through to the
                    // clerk-creation branch.
                    if (info != null && !string.IsNullOrEmpty(info.UserCode))
                    {
                        string positionCode = string.Empty;
                        sys_organize organize = new sys_organizeService().GetModel(ParamQuery.Instance().AndWhere(sys_organize._.OrganizeCode, info.OrganizeCode));
                        // Only an organisation with a non-empty OrganizeLevel makes the user an
                        // "agent". A missing organisation or an empty level gives a "saler".
                        if (organize != null && !string.IsNullOrEmpty(organize.OrganizeLevel))
                        {
                            // The role name is the text of the organisation level within the
                            // "NetPointLevel" code set.
                            info.RoleName = new sys_codeService().GetCodeByValueImport(organize.OrganizeLevel, "NetPointLevel");
                            info.OrganizeName = organize.OrganizeName;
                            //信用额度
                            var w = new sys_warehouseService().GetDynamic(ParamQuery.Instance()
                                .Select("MoneyLimited,UsedLimited")
                                .From(" sys_warehouse a left join sys_warehouseOrganizeMap b on a.WarehouseCode = b.WarehouseCode  ")
                                .AndWhere("b.OrganizeCode", organize.OrganizeCode), true);
                            if (w != null)
                            {
                                //剩余额度
                                decimal moneyLimited = (decimal)(w.MoneyLimited ?? 0);
                                decimal usedLimited = (decimal)(w.UsedLimited ?? 0);

                                // For example, MoneyLimited 5000 and UsedLimited 1200 give
                                // "信用额度:5000,剩余:3800". A limit that is not above zero leaves
                                // Description empty.
                                info.Description = w.MoneyLimited > 0 ? "信用额度:" + w.MoneyLimited + ",剩余:" + (moneyLimited - usedLimited) : "";
                            }
                            info.Userlevel = "agent";
                        }
                        else
                        {
                            // Without an organisation level, the role comes from the user's own
                            // PositionCode.
                            info.RoleName = new sys_codeService().GetTextByCode(info.PositionCode);
                            info.OrganizeName = organize != null ? organize.OrganizeName : "";
                            info.Description = "";
                            info.Userlevel = "saler";
                        }
                        // The openid is stored only when supplied, and the update matches the user
                        // by mobile.
                        if (!string.IsNullOrEmpty(openId))
                        {
                            //用户信息存在更改账户信息
                            new sys_userService().Update(ParamUpdate.Instance().Column(sys_user._.MicroOpenID, openId).AndWhere(sys_user._.UserCode, mobile));

                        }

                        GetDataForLoginAgent(info, "", context);

                    }
                    else
                    {
                        sys_userService sys_UserService = new sys_userService();

                        sys_UserService.InsertClerk(null, mobile, name, "04010101", "clerk", "");
                        // Reuses info if the query returned a row with an empty UserCode.
                        // Otherwise it creates an ExpandoObject so the properties below can be set
                        // dynamically.
                        info = info ?? new System.Dynamic.ExpandoObject();

                        // The mobile number serves as both UserCode and UserId, matching the clerk
                        // inserted above.
                        info.UserCode = mobile;
                        info.UserId = mobile;
                        info.UserName = name;
                        info.Userlevel = "saler";

                        GetDataForLoginAgent(info, "", context);

                    }

                }
            }
        }
    }
}
