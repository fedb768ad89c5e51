/*
 * Returns one page of web messages addressed to the caller's organization as a JSON success
 * response, newest first, each with its type text. The organization code comes from the caller's
 * enabled user record, and the HasCheck request value, defaulting to "0", filters the messages.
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

        public void GetAgentMessage(SecureWorker user, HttpContext context)
        {
            var model = new sys_userService().GetModel(
                ParamQuery.Instance().Select("OrganizeCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1));
            // Without an enabled user record or organization code, nothing is written to the
            // response.
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                int pageSize = 10;
                int pageNum = 1;
                var hasCheck = context.Request["HasCheck"] ?? "0";
                // When CheckNum yields 0 the default is kept, so pageSize stays 10. Any other
                // value is used as it is.
                pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
                pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

                var para = ParamQuery.Instance()
                    .Select("A.*,B.text as MessageType")
                    .From(" sys_WebMessage A left join sys_code B on a.ordertype=b.value ")

                    .AndWhere("B.CodeType", "AgentMessageType")
                    .AndWhere("HasCheck", hasCheck)
                    .AndWhere("ConsumerID", model.OrganizeCode)
                    .OrderBy(" CreateDate desc ")
                    .Paging(pageNum, pageSize);
                var data = new sys_WebMessageService().GetDynamicListWithPaging(para);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
            }
        }
    }
}
