/*
 * Signs an agent or salesperson in from a POSTed JSON body. It matches an enabled user by mobile
 * and password, requires a WeChat openid, and labels the user "agent" when their organization has
 * a level and "saler" otherwise. It then records the openid against the user and passes the
 * enriched user to GetDataForLoginAgent, which writes the reply.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void AuthLogin(HttpContext context)
        {
            //POST 方法
            using (StreamReader stream = new StreamReader(context.Request.InputStream))
            {
                string param = stream.ReadToEnd();

                // An empty body skips everything, and no response is written at all.
                if (!string.IsNullOrEmpty(param))
                {
                    JObject joData = JsonConvert.DeserializeObject<JObject>(param);
                    // Each absent key becomes an empty string instead of throwing, so only an
                    // empty mobile is rejected with its own message.
                    var mobile = joData["mobile"] != null ? joData["mobile"].ToString() : "";//手机号
                    var password = joData["password"] != null ? joData["password"].ToString() : "";//密码
                    var createtime = joData["createtime"] != null ? joData["createtime"].ToString() : "";//时间
                    var openid = joData["openid"] != null ? joData["openid"].ToString() : ""; //微信openid
                    var name = joData["name"] != null ? joData["name"].ToString() : "";//微信昵称
                    var headimg = joData["headimg"] != null ? joData["headimg"].ToString() : "";//微信头像
                    var unionid = joData["unionid"] != null ? joData["unionid"].ToString() : "";//微信 unionid

                    if (string.IsNullOrEmpty(mobile))
                    {
                        APIUtility.AjaxFail("0", "号码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }

                    // The query adds a constant Userlevel of 'sale', which both branches below
                    // overwrite with "agent" or "saler".
                    var usermodel = new sys_userService().GetDynamic(ParamQuery.Instance().Select(" *,'sale' as Userlevel ").AndWhere(sys_user._.IsEnable, "1").AndWhere(sys_user._.UserCode, mobile).AndWhere("Password", password));

                    // A matched account that arrives with an empty openid gets the same "account
                    // does not exist" reply as an unknown account.
                    if (usermodel != null && !string.IsNullOrEmpty(usermodel.UserCode) && !string.IsNullOrEmpty(openid))
                    {
                        sys_organize organizemodel = new sys_organizeService().GetModel(ParamQuery.Instance().AndWhere(sys_organize._.OrganizeCode, usermodel.OrganizeCode));

                        // Only an organization with a non-empty OrganizeLevel makes the user an
                        // agent; the role name is that level's text from the "NetPointLevel"
                        // codes.
                        if (organizemodel!=null && !string.IsNullOrEmpty(organizemodel.OrganizeLevel))
                        {
                            string organizeName =new sys_codeService().GetCodeByValueImport(organizemodel.OrganizeLevel, "NetPointLevel");

                            usermodel.RoleName = organizeName;

                            usermodel.OrganizeName = organizemodel.OrganizeName;

                            var warehouse = new sys_warehouseService().GetDynamic(ParamQuery.Instance().Select("MoneyLimited,UsedLimited").From(" sys_warehouse a left join sys_warehouseOrganizeMap b on a.WarehouseCode = b.WarehouseCode  ").AndWhere("b." + sys_warehouseOrganizeMap._.OrganizeCode, organizemodel.OrganizeCode));

                            if (warehouse != null)
                            {
                                decimal MoneyLimited = warehouse.MoneyLimited ?? 0;

                                decimal UsedLimited = warehouse.UsedLimited ?? 0;

                                // A missing UsedLimited counts as 0 in the remainder. For example,
                                // MoneyLimited 1000 and UsedLimited 300 give "信用额度:1000,剩余:700". A
                                // null or non-positive limit leaves Description empty.
                                usermodel.Description = (warehouse.MoneyLimited > 0 ? ("信用额度:" + warehouse.MoneyLimited + ",剩余:" + (MoneyLimited - UsedLimited)) : "");
                            }

                            usermodel.Userlevel = "agent";
                        }
                        else
                        {
                            usermodel.RoleName = new sys_codeService().GetTextByCode(usermodel.PositionCode);

                            // The organization can be null on this path, hence the
                            // null-conditional read.
                            usermodel.OrganizeName = organizemodel?.OrganizeName;

                            usermodel.Description = "";

                            usermodel.Userlevel = "saler";
                        }

                        // Each successful login overwrites the stored openid of the user whose
                        // UserCode equals the mobile.
                        new sys_userService().Update(ParamUpdate.Instance().Column(sys_user._.MicroOpenID, openid).AndWhere(sys_user._.UserCode, mobile));

                        GetDataForLoginAgent(usermodel, "", context);

                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                }
            }

        }

    }
}
