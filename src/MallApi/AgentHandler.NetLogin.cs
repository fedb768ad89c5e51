/*
 * Logs an agent or salesperson in by mobile number and SMS code. The body's mobile value picks an
 * enabled user by user code or phone number, and then mobile, code and createtime must together
 * match a stored sms_SendMsg row. On a match, the user's organisation decides the role: an
 * organisation with a level makes an agent with a level name and a credit note, and anything else
 * makes a salesperson named by position. The filled user object and the code are then handed to
 * GetDataForLoginAgent.
 */
using Newtonsoft.Json;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void NetLogin(HttpContext context)
        {
            //接收参数
            using (System.IO.StreamReader stream = new System.IO.StreamReader(context.Request.InputStream))
            {
                string inputStr = stream.ReadToEnd();
                // An empty body writes no reply at all, because both failure paths sit inside this
                // branch.
                if (!string.IsNullOrEmpty(inputStr))
                {
                    var input_invoiceObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(inputStr);
                    var mobile = input_invoiceObj["mobile"] != null ? input_invoiceObj["mobile"].ToString() : "";
                    var code = input_invoiceObj["code"] != null ? input_invoiceObj["code"].ToString() : "";
                    // The createtime value is never parsed as a date; it is matched as text
                    // against the TimeToken column of the sent code.
                    var typeToken = input_invoiceObj["createtime"] != null ? input_invoiceObj["createtime"].ToString() : "";
                    var openid = input_invoiceObj["openid"] != null ? input_invoiceObj["openid"].ToString() : "";
                    if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(code))
                    {
                        APIUtility.AjaxFail("0", "账号名或验证码不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                    
                    sys_userService oSys_userService = new sys_userService();//用户
                    
                    // Constant Userlevel and OrganizeID columns are selected so the dynamic row
                    // has both properties for the later assignments to overwrite.
                    var userObj = oSys_userService.GetDynamic(Core.ParamQuery.Instance()
                        .Select(" *,'sale' as Userlevel,0 as OrganizeID ")
                        .AndWhere("UserCode", $"(UserCode='{mobile.Replace("'", "''")}' or UserMobile='{mobile.Replace("'", "''")}')", Core.Cp.SQL)
                        .AndWhere("IsEnable", 1));
                    if (userObj == null)
                    {
                        APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                    var msmSend = new sms_SendMsgService().GetModel(Core.ParamQuery.Instance()
                        .AndWhere("Moblie", $"{mobile}")
                        .AndWhere("Code", $"{code}")
                        .AndWhere("TimeToken", $"{typeToken}")) ?? new sms_SendMsg();
                    // With no matching code row the empty fallback object is used, and its GUID is
                    // empty, so a non-empty GUID is what proves the code.
                    if (!string.IsNullOrEmpty(msmSend.GUID))
                    {
                        if (!string.IsNullOrEmpty(openid) && userObj.MicroOpenID != openid)
                        {
                            // The row to update is chosen by UserCode equal to the mobile text as
                            // entered.
                            oSys_userService.Update(Core.ParamUpdate.Instance().Column("MicroOpenID", openid).AndWhere("UserCode", mobile));
                        }

                        //获取组织信息
                        sys_organize sys_organizeMode = new sys_organizeService().GetModel(Core.ParamQuery.Instance().AndWhere("OrganizeCode", userObj.OrganizeCode));
                        userObj.OrganizeID = sys_organizeMode?.OrganizeID;
                        if (sys_organizeMode != null && !string.IsNullOrEmpty(sys_organizeMode.OrganizeLevel))
                        {
                            string RoleName = sys_organizeMode.OrganizeLevel;
                            var oCode_Coder = new sys_codeService();
                            // The organisation's level value is turned into its display text from
                            // the NetPointLevel code type.
                            string codeText = oCode_Coder.GetCodeByValueImport(RoleName, "NetPointLevel");
                            userObj.RoleName = codeText;
                            userObj.OrganizeName = sys_organizeMode.OrganizeName;

                            //信用额度
                            var mode = new sys_warehouseService().GetDynamic(Core.ParamQuery.Instance()
                                .Select("MoneyLimited,UsedLimited")
                                .From(" sys_warehouse a left join sys_warehouseOrganizeMap b on a.WarehouseCode = b.WarehouseCode  ")
                                .AndWhere("a.OrganizeCode", sys_organizeMode.OrganizeCode));
                            if (mode != null)
                            {
                                // Null limits count as zero, so with MoneyLimited 5000 and
                                // UsedLimited 1200 the text reads 信用额度:5000,剩余:3800. A limit that
                                // is not above zero leaves Description empty.
                                decimal MoneyLimited = mode.MoneyLimited ?? 0;
                                decimal UsedLimited = mode.UsedLimited ?? 0;
                                userObj.Description = mode.MoneyLimited > 0 ? "信用额度:" + mode.MoneyLimited + ",剩余:" + (MoneyLimited - UsedLimited) : "";
                            }
                            userObj.Userlevel = "agent";//代理商登录
                        }
                        else
                        {
                            // Without an organisation level, the role name comes from the user's
                            // position code instead.
                            userObj.RoleName = new sys_codeService().GetTextByCode(userObj.PositionCode);
                            userObj.OrganizeName = sys_organizeMode?.OrganizeName;
                            userObj.Description = "";
                            userObj.Userlevel = "saler";//销售员登录
                        }
                        GetDataForLoginAgent(userObj, code, context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "验证码错误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                }
            }
        }
    }
}
