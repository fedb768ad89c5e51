/*
 * Serves two agent requests, each querying a data service and writing a JSON success reply to the
 * HTTP context. The reward-policy request follows a chain: caller's worker code, then their
 * enabled user's organize code, then that organize's level, then the policies for that level. The
 * invoice-class request reads code-table rows directly.
 */
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        //获取奖励政策
        public void GetExcitation(HttpContext context, SecureWorker Secureuser)
        {
            // Reads only OrganizeCode from the enabled user whose UserCode equals the caller's
            // worker code.
            var Bm = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1), true);
            string BmCode = Bm.OrganizeCode;
            var o = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", BmCode), true);
            var service = new sms_AgentStandardService();
            var param = new ParamQuery();
            // The alias makes the JSON fields Policy and PolicyTitle; rows are filtered by the
            // caller's organize level.
            param.Select("PolicyContent as Policy,PolicyTitle").AndWhere("OrganizeLevel", o.OrganizeLevel);
            var lst = service.GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(lst), "操作成功", context);
        }
        /// <summary>
        /// 获取发票类型 
        /// </summary>
        /// <param name="context"></param>
        public void GetInvoiceClass(HttpContext context, SecureWorker Secureuser)
        {
            var service = new sys_codeService();
            var param = new ParamQuery();
            // Only code-table rows of type Invoiceclass are returned, with three columns.
            param.Select("Value,Text,Description").AndWhere("codetype", "Invoiceclass");
            var lst = service.GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(lst), "操作成功", context);
        }
    }
}
