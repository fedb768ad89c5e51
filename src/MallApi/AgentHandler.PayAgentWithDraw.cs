/*
 * Marks an agent withdrawal record as paid: it reads the JSON request body and writes the payment
 * time, remark, picture and a paid state onto the row whose RowId matches.
 */
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Core;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void PayAgentWithDraw(SecureWorker Secureuser, HttpContext context)
        {
            string Rid = Secureuser.WorkerCode;
            int result = 0;

            string reqjson = getJson(context);

            // A body that is not a JSON object makes this cast throw.
            dynamic ReqObj = (JObject)JsonConvert.DeserializeObject(reqjson);
            //参数
            string RowId = ReqObj.RowId;
            string PayTime = ReqObj.PayTime;
            string Remark = ReqObj.Remark;
            string PayPic = ReqObj.PayPic;

            // One update writes the payment details and sets PayState to 1, filtered only by
            // RowId.
            result = new sms_AgentWithDrawService().Update(
                        ParamUpdate.Instance()
                        .Column(sms_AgentWithDraw._.PayTime, PayTime)
                        .Column(sms_AgentWithDraw._.Remark, Remark)
                        .Column(sms_AgentWithDraw._.PayPic, PayPic)
                        .Column(sms_AgentWithDraw._.PayState, 1)
                        .AndWhere(sms_AgentWithDraw._.RowId, RowId)
                        );

            // The value returned by Update is serialized and sent with the success message,
            // whatever that value is.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }
    }
}
