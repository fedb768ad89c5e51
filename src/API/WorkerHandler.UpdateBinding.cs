/*
 * Changes the number bound to a work order's virtual-number binding. It loads the stored binding
 * by WorkOrderID, signs the binding id, the current and new numbers and a Unix timestamp, and
 * posts them as JSON to the remote number-pool service. When the service answers code "0" and the
 * binding is flagged as bound, the new number is written back locally.
 */
using System;
using System.Collections;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 变更手机号绑定关系
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void UpdateBinding(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string telU        = context.Request["mobile"];
            string apiUrl      = "http://api.1ketong.com:81/ykt-pool/number/axb/update_tel_binded";
            string corpSecur   = "YOUR_CORP_SECRET";
            string corpKey     = "YOUR_CORP_KEY";
            Hashtable reqHt    = new Hashtable();
            var guid           = Guid.NewGuid().ToString("N");
            // The same timestamp string feeds both the signature and the JSON body, so the two
            // must not be computed separately.
            string ts          = GetCurrentTimeUnix().ToString();

            //查询绑定信息
            sms_VirtualMobileBind bindInfoQuery = new sms_VirtualMobileBindService().GetModel(ParamQuery.Instance()
               .AndWhere("WorkOrderID", WorkOrderID), true);
            // Stops before any remote call when no binding exists or it has no bind_id.
            if (bindInfoQuery == null || string.IsNullOrEmpty(bindInfoQuery.bind_id))
            {
                APIUtility.AjaxFail("0", "找不到绑定信息", HttpStatusCode.NotAcceptable, context);
                return;
            }

            //绑定手机号
            setParameter(reqHt, "corp_key", corpKey);
            setParameter(reqHt, "bind_id", bindInfoQuery.bind_id);
            setParameter(reqHt, "tel_binded", bindInfoQuery.tel_b);
            setParameter(reqHt, "tel_update", telU);
            setParameter(reqHt, "ts", ts);
            // The signature covers exactly the values put into reqHt, which the JSON body repeats.
            var sign = this.createSign(reqHt, context, corpSecur);
            //请求数据地址
            String reqData = JsonConvert.SerializeObject(new
            {
                sign       = sign,
                tel_update = telU ?? "",
                tel_binded = bindInfoQuery.tel_b ?? "",
                bind_id    = bindInfoQuery.bind_id,
                ts         = ts,
                corp_key   = corpKey
            });
            string bindResult  = WebRequestHelper.PostJsonDataMobile(reqData, apiUrl);
            // The reply is read dynamically and must contain "code" and "message" keys.
            dynamic data = JsonConvert.DeserializeObject(bindResult);
            if (data["code"].ToString() == "0" && bindInfoQuery.isbind)
            {
                // The new message is prefixed to the stored one, so "ok" plus stored "bound"
                // becomes "okbound".
                new sms_VirtualMobileBindService().Update(ParamUpdate.Instance()
                    .Column("tel_b", telU)
                    .Column("code", data["code"].ToString())
                    .Column("msg", data["message"].ToString() + bindInfoQuery.msg)
                    .AndWhere("bind_id", bindInfoQuery.bind_id));
            }
            // Reports success with the raw service reply whatever code it carried.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(bindResult), "操作成功", context);
        }
        
    }
}
