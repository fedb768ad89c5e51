/*
 * Handles a worker's request to reach a customer's mobile through an intermediary number. It loads
 * the work order, with a service-point filter chosen by the VirtualMobile site setting, and then
 * takes one of three paths. For "true", it reuses or creates a binding through an HTTP endpoint
 * and then calls VirtualDial. For "aliVirtualMobile", it reuses or creates a binding through the
 * Alibaba Cloud SDK and returns the intermediary number as JSON. Any other setting, or a missing
 * order, returns the Mobile value unchanged. Each new binding is written to sms_VirtualMobileBind,
 * and later requests for the same worker and mobile read that table so they reuse an unexpired
 * number.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Net;
using System.Web;

using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler:BaseHandler
    {
        
        #region 虚拟号码绑定
        /// <summary>
        /// 虚拟号码绑定
        /// </summary>
        protected void VirtualAXBBind(SecureWorker user, HttpContext context)
        {
            string workercode = user.WorkerCode;
            string workorderid = context.Request["WorkOrderID"];
            string secretOtherNo = context.Request["Mobile"];
            // The AccessID value goes to both the bind POST and VirtualDial, while the AccessKey
            // value goes to the signature and to VirtualDial.
            string corp_key = ZConfig.GetConfigString("AccessID");
            string corp_secret = ZConfig.GetConfigString("AccessKey");
            

            string isstationleader = new sms_workerService().GetField<string>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("workercode", workercode)
                .AndWhere("", "(IsStationLeader=1 or IsStationLeaderTwo=1)", Cp.SQL));
            SiteSettings masterSettings = SettingsManager.GetMasterSettings(false);
            dynamic workOrder = null;
            if (masterSettings.VirtualMobile != null && masterSettings.VirtualMobile == "aliVirtualMobile")
            {
                 workOrder = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("*")
                    .AndWhere("workorderid", workorderid)
                    .AndWhere("ServicePoint", "04010101010101"), true);
            }
            else
            {
                 // Any setting other than "aliVirtualMobile" lands here, including "true" and
                 // null, so the "true" path only sees orders whose ServicePoint starts with
                 // 04010203.
                 workOrder = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("*")
                    .AndWhere("workorderid", workorderid)
                    .AndWhere("", "ServicePoint like '04010203%'", Cp.SQL), true);
            }
            Hashtable response = new Hashtable();
            // The GUID in "N" format is 32 hex digits with no hyphens; it is only stored in the
            // inserted binding row.
            string request_id = System.Guid.NewGuid().ToString("N");
            string nonce = ApiUtils.RandomString(8, false, 1);
            string timestamp = GetCurrentTimeUnix().ToString();
            // The nonce, timestamp and signature are made once per request and sent only with the
            // HTTP bind call; the timestamp is also stored as ts in both insert paths.
            string sign = createSign(corp_secret, nonce, timestamp);
            string isReject = "";
            Boolean ip = false;
            // A loaded order whose IsReject is true blocks the "true" path. That request then
            // fails the "aliVirtualMobile" test and reaches the final branch, which echoes the raw
            // Mobile value.
            if (workOrder!=null && (workOrder.IsReject != null && workOrder.IsReject==true))
            {
                ip = true;
            }
            if (masterSettings.VirtualMobile!=null && masterSettings.VirtualMobile == "true" && workOrder != null && !ip)
            {
                // An existing binding is reused only if it matches this worker and mobile, is
                // flagged bound and has an expirationtime later than now.
                sms_VirtualMobileBind cxm = new sms_VirtualMobileBindService().GetModel(ParamQuery.Instance().Select("tel_a,tel_b,tel_x,ID").AndWhere("tel_a", workercode).AndWhere("tel_b", secretOtherNo).AndWhere("isbind", 1).AndWhere("expirationtime", DateTime.Now, Cp.Greater), true);
                if (cxm != null && cxm.ID > 0) { 
                    isReject = cxm.tel_x;
                    VirtualDial(corp_key, corp_secret, cxm.tel_x, secretOtherNo, context);
                }
                else
                {
                    string secretBindApi = ZConfig.GetConfigString("AccessUrl") + "/admin/sdk/virtual_number/bindnum";
                    // The bind body carries only the worker code; the customer mobile is not sent
                    // to this endpoint.
                    string param = "{\"bind_number\":\"" + workercode + "\"}";
                    string result = WebRequestHelper.PostVirtualTel(param, secretBindApi, corp_key, nonce, timestamp, sign);
                    dynamic json = JsonConvert.DeserializeObject(result);
                    string secretNo="";
                    Boolean isbind = false;
                    // A code of "0" is treated as success, and result.did holds the assigned
                    // intermediary number.
                    if (json.code.ToString() == "0")
                    {
                        secretNo = json.result.did.ToString();
                        isbind = true;
                        // The expirationtime of three days ahead is what the lookup above compares
                        // against. A binding created now is reused by the same worker and mobile
                        // for the next 72 hours.
                        new sms_VirtualMobileBindService().Insert(ParamInsert.Instance()
                            .Column("corp_key", corp_secret)
                            .Column("request_id", request_id)
                            .Column("tel_a", workercode)
                            .Column("tel_b", secretOtherNo)
                            .Column("expiration", "15")
                            .Column("expirationtime", DateTime.Now.AddDays(3))
                            .Column("code", json.code.ToString())
                            .Column("msg", json.message.ToString())
                            .Column("ts", timestamp)
                            .Column("createtime", DateTime.Now)
                            .Column("isbind", isbind)
                            .Column("workorderid", workorderid)
                            .Column("tel_x", secretNo)
                            .Column("bind_id", secretNo)
                            );
                        VirtualDial(corp_key, corp_secret, secretNo, secretOtherNo, context);
                    }
                    else
                    {
                        // Returning here skips the success message, so the caller gets only the
                        // failure reply.
                        APIUtility.AjaxFail("0", "绑定失败" + json.message.ToString(), HttpStatusCode.NotAcceptable,context);
                        return;
                    }
                    isReject = secretNo;
                    
                }
                secretOtherNo = isReject;
                // This reply follows VirtualDial, whether the number came from a stored binding or
                // a fresh one.
                APIUtility.AjaxSuccess("1", "正在呼叫，请稍等！", context);
            }
            else if (masterSettings.VirtualMobile != null && masterSettings.VirtualMobile == "aliVirtualMobile" && workOrder != null)
            {
                // This uses the same reuse rule as the HTTP path, so a stored SDK binding is
                // returned without contacting the provider.
                sms_VirtualMobileBind cxm = new sms_VirtualMobileBindService().GetModel(ParamQuery.Instance().Select("tel_a,tel_b,tel_x,ID").AndWhere("tel_a", workercode).AndWhere("tel_b", secretOtherNo).AndWhere("isbind", 1).AndWhere("expirationtime", DateTime.Now, Cp.Greater), true);
                if (cxm != null && cxm.ID > 0)
                {
                    isReject = cxm.tel_x;
                }
                else
                {
                    AlibabaCloud.SDK.Dyplsapi20170525.Client client = Bralera.VirtualMobile.VirtualMobile.CreateClient(masterSettings.VirtualMobileKeyId, masterSettings.VirtualMobileKeySecret);
                    // The worker code is passed as the A number and the customer mobile as the B
                    // number, within the configured group key.
                    BindAxbResponse bindResponse = Bralera.VirtualMobile.VirtualMobile.BindAxb(client, masterSettings.MobileGroupKey, workercode, secretOtherNo, "");
                    // Only the exact code "OK" counts as success; any other code ends the request
                    // with a failure reply.
                    if (bindResponse.Body.Code == "OK")
                    {
                        // The SDK's SubsId is stored as bind_id and SecretNo as tel_x. The lookup
                        // above returns tel_x on reuse.
                        new sms_VirtualMobileBindService().Insert(ParamInsert.Instance()
                            .Column("corp_key", corp_secret)
                            .Column("request_id", request_id)
                            .Column("tel_a", workercode)
                            .Column("tel_b", secretOtherNo)
                            .Column("expiration", "3")
                            .Column("expirationtime", DateTime.Now.AddDays(3))
                            .Column("code", bindResponse.Body.Code)
                            .Column("msg", bindResponse.Body.Message)
                            .Column("ts", timestamp)
                            .Column("createtime", DateTime.Now)
                            .Column("isbind", true)
                            .Column("workorderid", workorderid)
                            .Column("tel_x", bindResponse.Body.SecretBindDTO.SecretNo)
                            .Column("bind_id", bindResponse.Body.SecretBindDTO.SubsId)
                            );
                        isReject = bindResponse.Body.SecretBindDTO.SecretNo;
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "绑定失败" + bindResponse.Body.Message.ToString(), HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                }
                secretOtherNo = isReject;
                context.Response.ContentType = "text/plain";
                // The intermediary number is placed at data.data.code in a hand-built JSON string
                // sent as plain text, with status 0.
                string outdata = "{\"data\":{\"data\":{\"code\":\"" + secretOtherNo + "\"}},\"msg\":\"数据问题\",\"status\":0}";
                context.Response.Write(outdata);
            }
            else
            {
                
                context.Response.ContentType = "text/plain";
                // Here secretOtherNo still holds the original Mobile parameter, so the caller
                // receives the customer's own number in the same JSON shape.
                string outdata = "{\"data\":{\"data\":{\"code\":\"" + secretOtherNo + "\"}},\"msg\":\"数据问题\",\"status\":0}";
                context.Response.Write(outdata);
            }
        }
        #endregion

    }
}
