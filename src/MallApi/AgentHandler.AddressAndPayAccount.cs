/*
 * Serves customer address options and bank account lists to API callers. The address request first
 * checks that the worker's code matches an enabled system user. It then loads enabled address
 * codes and splits them into four lists by parent code. The bank account requests skip that check
 * and return the list directly. Each result is serialized with JsonAllStringConvert and written
 * through APIUtility.
 */
using System.Linq;
using System.Web;
using System.Net;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        #region 客户收货地址
        public void GetConsumerAdderss(HttpContext context, SecureWorker user)
        {
            var cloudUserService = new sys_userService();
            // Only UserCode is selected, so the lookup just confirms an enabled user exists. A
            // null result or an empty UserCode falls through to the failure response.
            var cloudUser = cloudUserService.GetModel(ParamQuery.Instance()
                .Select("UserCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1)
            );
            if (cloudUser != null && !string.IsNullOrEmpty(cloudUser.UserCode))
            {
                sys_codeService sysCodeService = new sys_codeService();
                // One query loads every enabled CustomerAddress code, and the lines below group
                // them in memory. A code whose ParentCode matches none of the four values is left
                // out of the response.
                var dynamicList = sysCodeService.GetDynamicList(ParamQuery.Instance()
                    .Select("Text,ParentCode")
                    .AndWhere("", "codetype='CustomerAddress' and IsEnable=1", Cp.SQL)
                );
                var local = dynamicList.Where(p => p.ParentCode == "494358").ToList();
                var tameshima = dynamicList.Where(p => p.ParentCode == "494359").ToList();
                var chiba = dynamicList.Where(p => p.ParentCode == "494360").ToList();
                var yamasa = dynamicList.Where(p => p.ParentCode == "494361").ToList();           
                // The anonymous type's property names become the JSON keys the caller reads.
                var obj=new
                {
                    local = local,
                    tameshima = tameshima,
                    chiba = chiba,
                    yamasa = yamasa,
                };
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(obj), "操作成功", context);
            }
            else
            {
                // Rejects with error code "0" and HTTP 405.
                APIUtility.AjaxFail("0", "用户信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        #endregion
        
        #region 获取银行账户信息
        protected void GetPayAccount(HttpContext context)
        {
            sys_codeService csService = new sys_codeService();
            var bankInfoList = csService.GetPayAccountListByType("BankAccount");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(bankInfoList), "操作成功！", context);
        }
        #endregion

        #region 获取银行账户
        /// <summary>
        /// Returns the same "BankAccount" list as the overload above.
        /// </summary>
        protected void GetPayAccount(SecureWorker user, HttpContext context)
        {
            sys_codeService csService = new sys_codeService();
            var bankInfoList = csService.GetPayAccountListByType("BankAccount");

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(bankInfoList), "操作成功！", context);
        }
        #endregion
    }
}
