/*
 * Returns a worker's profile as JSON, looked up by the WorkerCode request value. The loaded
 * record's role code is replaced by its display text from the Position code table, and its
 * organization name by its home company's name. A missing code or unmatched worker ends with a
 * NotAcceptable failure.
 */
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler:BaseHandler
    {

        public void GetWorkOrderInfo(HttpContext context)
        {
            var workerCode = context.Request["WorkerCode"];
            if (string.IsNullOrEmpty(workerCode))
            {
                APIUtility.AjaxFail("0", "师傅信息错误", HttpStatusCode.NotAcceptable, context);
                return;
            }

            dynamic workerWorkOrderList = new sms_workerService().GetDynamic(ParamQuery.Instance().Select("RoleName,WorkerName,WorkerNo,WorkerCode,OrganizeName,Pic").AndWhere("WorkerCode", workerCode), true);
            // A null WorkerCode on the loaded record means no worker matched the code.
            if (workerWorkOrderList.WorkerCode == null)
            {
                APIUtility.AjaxFail("0", "师傅信息错误", HttpStatusCode.NotAcceptable, context);
                return;
            }

            //职位
            List<object> positionList = new sys_codeService().GetValueTextListByType("Position");
            Dictionary<string, string> positionPairs = new Dictionary<string, string>();
            foreach (dynamic position in positionList)
            {
                // Add throws if the Position table repeats a value.
                positionPairs.Add(position.value, position.text);
            }

            if (workerWorkOrderList.RoleName == null)
            {
                // Workers with no role get a fixed default role text.
                workerWorkOrderList.RoleName = "初级工程师";
            }
            else
            {
                // The indexer throws if the role code is absent from the Position table.
                workerWorkOrderList.RoleName = positionPairs[workerWorkOrderList.RoleName];
            }


            dynamic homeCompany = new sys_organizeService().GetHomeCompanyOrgnazie(workerWorkOrderList.OrganizeName);
            workerWorkOrderList.OrganizeName = homeCompany.OrganizeName.ToString();

            // The same record, with both fields overwritten, is serialized as the response.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(workerWorkOrderList), "操作成功", context);
        }



    }
}
