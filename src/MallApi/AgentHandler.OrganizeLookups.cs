/*
 * Serves agent-module lookups as JSON success responses: code-table lists for courier companies
 * and stock-return reasons, agent standard prices limited to the caller's organization, and that
 * organization's receiving address and payment account. The user-scoped methods first resolve the
 * worker's OrganizeCode through sys_userService and then query by it. The address and account
 * lookups reply with AjaxFail and MethodNotAllowed when no organization code is found. Each method
 * writes its reply to the context and returns nothing.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Core;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 代理模块＿处理
    /// </summary>
    public partial class AgentHandler:BaseHandler
    {
        /// <summary>
        /// 快递公司
        /// </summary>
        /// <param name="context"></param>
        protected void GetExpressCompany(HttpContext context)
        {
            sys_codeService codeService = new sys_codeService();
            // The sys_code entries of type CourierCompany are serialized as the whole payload.
            List<object> list = codeService.GetValueValueTextPicListByType("CourierCompany");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        /// <summary>
        /// 退货原因
        /// </summary>
        /// <param name="context"></param>
        protected void StockBackReason(HttpContext context)
        {
            sys_codeService codeService = new sys_codeService();
            // Same lookup as the courier list, but for the StockBackReason code type.
            List<object> list = codeService.GetValueValueTextPicListByType("StockBackReason");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        /// <summary>
        /// 获取网点等级（在采购网市场-加盟代理-成为代理商中调用）
        /// </summary>
        public void GetAgentLevel(HttpContext context, SecureWorker user)
        {
            string workerCode = user.WorkerCode;
            // Passed by ref so GetUserOrgnaize can set it; 1 is only the starting value.
            int organizeLevel = 1;
            sms_AgentStandardService agentStandardService = new sms_AgentStandardService();
            sys_userService userService = new sys_userService();
            string UserOrganizeCode = userService.GetUserOrgnaize(workerCode, ref organizeLevel);
            // The code is concatenated into SQL string literals below, so each single quote is
            // doubled, turning A'1 into A''1. A null code becomes empty, making both patterns '%',
            // which match any non-null organization code.
            string safeOrganizeCode = (UserOrganizeCode ?? "").Replace("'", "''");
            // Joins each agent standard to its NetPointLevel code row to get the level name. Both
            // tables are limited to organization codes that start with the user's code, and rows
            // are sorted by OrderNum ascending.
            List<object> list= agentStandardService.GetDynamicList(ParamQuery.Instance()
                .Select(@"BuyingPrice,
                            ConfirmPrice,
                            b.text as OrganizeLevelName,
                            a.Remark,
	                        OrganizeLevel")
                .From("sms_AgentStandard a left join sys_code b on a.OrganizeLevel=b.value  ")
                .AndWhere("b.codetype", "NetPointLevel")
                .AndWhere("a.OrganizeCode", "a.OrganizeCode like '" + safeOrganizeCode + "%'", Cp.SQL)
                .AndWhere("b.OrganizeCode", "b.OrganizeCode like '" + safeOrganizeCode + "%'", Cp.SQL)
                .OrderBy(" OrderNum asc"));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功",context);
        }

        /// <summary>
        /// 获取机构的收货地址
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        public void GetOrganizeAddress(HttpContext context, SecureWorker user)
        {
            // Finds the calling worker's organization by UserCode.
            var org = new sys_userService().GetModel(ParamQuery.Instance()
                .Select("OrganizeCode")
                .AndWhere("UserCode", user.WorkerCode));
            // A missing user row or an empty code goes to the failure reply.
            if (org != null && !string.IsNullOrEmpty(org.OrganizeCode))
            {
                //机构信息
                var model = new sys_organizeService().GetModel(ParamQuery.Instance()
                .Select(@"isnull(TakeGoodsPerson,'') TakeGoodsPerson
                ,isnull(TakeGoodsPhone,'') TakeGoodsPhone
                ,isnull(TakeGoodsAddress,'') TakeGoodsAddress")
                .AndWhere("OrganizeCode", org.OrganizeCode));
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
            }
            else
                APIUtility.AjaxFail("0", "机构信息有误!", System.Net.HttpStatusCode.MethodNotAllowed, context);//机构信息错误!
        }

        /// <summary>
        /// 获取机构收款资料
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        public void GetOrganizeAccountByCode(HttpContext context, SecureWorker user)
        {
            // Unlike the address lookup, this one also requires IsEnable = 1, so a disabled user
            // gets the failure reply.
            var org = new sys_userService().GetModel(ParamQuery.Instance()
                .Select("OrganizeCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1));
            if (org != null && !string.IsNullOrEmpty(org.OrganizeCode))
            {
                //机构信息
                sys_organizeService service = new sys_organizeService();
                // Reads the withdrawal-notice announcement text of type AgentMoney, to be attached
                // to the account data.
                dynamic agentMoneyModel = service.GetDynamic(Bralera.Core.ParamQuery.Instance().Select("Content").From("sms_Announcement").AndWhere("AnnouncementType", "AgentMoney").AndWhere("Title", "提现需知"));
                dynamic model = service.GetDynamic(ParamQuery.Instance()
                .Select(@"FRBank ,FRAccount ,BankUserName ,AlipayAppAccount ,AlipayAppPerson")
                .AndWhere("OrganizeCode", org.OrganizeCode));
                // Content is added only when that announcement exists; otherwise the reply carries
                // just the bank and Alipay fields.
                if(agentMoneyModel != null)
                    model.Content = agentMoneyModel.Content;
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
            }
            else
                APIUtility.AjaxFail("0", "机构信息有误!", System.Net.HttpStatusCode.MethodNotAllowed, context);//机构信息错误!
        }
    }
}
