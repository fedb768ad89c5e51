/*
 * Releases virtual-number (AXB) bindings for a work order and fetches the call recording link for
 * a single binding. Both handlers read the master site settings, whose VirtualMobile value picks
 * the provider path: "true" uses a signed HTTP POST, and "aliVirtualMobile" uses an SDK client
 * built from the key id and secret. The unbind handler updates each binding row's isbind, code and
 * msg from the provider's reply. It also lowers the bind count of the middle number on the HTTP
 * path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {

        /// <summary>
        /// Returns a failure if the work order has no bindings that are both active and carry a
        /// non-empty bind_id. Otherwise it sends the success reply after the loops end, whatever
        /// each unbind returned. It does the same when VirtualMobile matches neither provider
        /// value.
        /// </summary>
        protected void VirtualAXBUnBind(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string agent_general_id = Bralera.Utils.ZConfig.GetConfigString("AccessID");
            string signkey = Bralera.Utils.ZConfig.GetConfigString("AccessKey");

            Hashtable ht = new Hashtable();
            string requestId = Guid.NewGuid().ToString("N");
            // The nonce, the timestamp and the signature built from them are made once. Every POST
            // in the loop below reuses them.
            string nonce = Bralera.Utils.ApiUtils.RandomString(8, false, 1);
            string timestamp = GetCurrentTimeUnix().ToString();


            string sign = createSign(signkey, nonce, timestamp);

            SiteSettings masterSettings = Bralera.Core.SettingsManager.GetMasterSettings(false);

            // This fallback reply is only replaced inside the HTTP loop. Each pass overwrites it,
            // so it only ever holds the last reply.
            string result = "{\"result\":\"0\",\"message\":\"fail\"}";

            // The bind_id clause is passed as raw SQL. It drops rows whose bind_id is empty or
            // NULL, since the unbind calls and the row updates both key on it.
            List<Bralera.Models.sms_VirtualMobileBind> SmsVirtualMobileBindCollection_data = new Bralera.Models.sms_VirtualMobileBindService().GetModelList(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID).AndWhere("bind_id", "(bind_id!='' and bind_id is not null)", Cp.SQL).AndWhere("isbind", true));

            if (SmsVirtualMobileBindCollection_data.Count == 0)
            {
                APIUtility.AjaxFail("0", "找不到绑定信息", HttpStatusCode.NotAcceptable, context);
                return;
            }

            if(masterSettings.VirtualMobile != null && masterSettings.VirtualMobile == "true")
            {


                foreach (Bralera.Models.sms_VirtualMobileBind SmsVirtualMobileBindEntity in SmsVirtualMobileBindCollection_data)
                {

                    string    AccessUrl1 = Bralera.Utils.ZConfig.GetConfigString("AccessUrl") + "/admin/sdk/virtual_number/unbindnum";

                    // The request body names the middle number (tel_x) and the bound number
                    // (tel_b) for the provider to release.
                    string    data1 = $"{{\"did\":\"{SmsVirtualMobileBindEntity.tel_x}\",\"bind_number\":\"{SmsVirtualMobileBindEntity.tel_b}\"}}";

                    result = Bralera.Utils.WebRequestHelper.PostVirtualTel(data1, AccessUrl1, agent_general_id, nonce, timestamp, sign);
                    var SmsVirtualMobile = new Bralera.Models.sms_VirtualMobileService().GetModel(Bralera.Core.ParamQuery.Instance().Select("*").AndWhere("mobile", SmsVirtualMobileBindEntity.tel_x), true);
                    // This is a read-then-write decrement. If the count read is 5, the value
                    // written is 4. It happens before the reply is parsed, so it runs whether or
                    // not the unbind succeeded.
                    new Bralera.Models.sms_VirtualMobileService().Update(Bralera.Core.ParamUpdate.Instance().Column("bindcounts", SmsVirtualMobile.bindcounts - 1).AndWhere("mobile", SmsVirtualMobileBindEntity.tel_x));


                    dynamic jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                    var isbind = true;
                    // Only code "0" counts as unbound. Any other code leaves isbind true.
                    if (jsonData["code"].ToString() == "0")
                    {
                        isbind = false;
                    }
                    // The update is keyed by bind_id. The new msg puts the outcome and the
                    // provider message in front of the row's earlier msg, keeping a running
                    // history.
                    new Bralera.Models.sms_VirtualMobileBindService().Update(Bralera.Core.ParamUpdate.Instance().Column("isbind", isbind).Column("code", jsonData["code"].ToString()).Column("msg", "解绑：" + (isbind ? "失败" : "成功") + jsonData["message"].ToString() + "," + SmsVirtualMobileBindEntity.msg).AndWhere("bind_id", SmsVirtualMobileBindEntity.bind_id));

                }
            }

            if (masterSettings.VirtualMobile != null && masterSettings.VirtualMobile == "aliVirtualMobile")
            {
                var client = Bralera.VirtualMobile.VirtualMobile.CreateClient(masterSettings.VirtualMobileKeyId, masterSettings.VirtualMobileKeySecret);
                foreach (Bralera.Models.sms_VirtualMobileBind SmsVirtualMobileBindEntity in SmsVirtualMobileBindCollection_data)
                {
                    // 解绑间接通话关系
                    var response = Bralera.VirtualMobile.VirtualMobile.UnbindSubscription(client, SmsVirtualMobileBindEntity.bind_id, SmsVirtualMobileBindEntity.tel_x);
                    var isbind = true;
                    // On this path only the code "OK" marks the binding as released.
                    if(response.Body.Code == "OK")
                    {
                        isbind = false;
                    }
                    new Bralera.Models.sms_VirtualMobileBindService().Update(Bralera.Core.ParamUpdate.Instance().Column("isbind", isbind).Column("code", response.Body.Code).Column("msg", "解绑：" + (isbind ? "失败" : "成功") + response.Body.Message + "," + SmsVirtualMobileBindEntity.msg).AndWhere("bind_id", SmsVirtualMobileBindEntity.bind_id));
                }

            }
            APIUtility.AjaxSuccess("1", "解除成功", context);
        }

        /// <summary>
        /// The record is looked up by the ID request value. Its bind_id and creation time,
        /// formatted as yyyy-MM-dd HH:mm:ss, identify the recording to the provider.
        /// </summary>
        protected void VirtualAXBBindRecord(HttpContext context)
        {
            var ID = context.Request["ID"];
            SiteSettings masterSettings = Bralera.Core.SettingsManager.GetMasterSettings(false);
            if (masterSettings.VirtualMobile != null && masterSettings.VirtualMobile == "aliVirtualMobile")
            {
                Bralera.Models.sms_VirtualMobileBind sms_Entity = new Bralera.Models.sms_VirtualMobileBindService().GetModel(Bralera.Core.ParamQuery.Instance().Select("*").AndWhere("ID", ID), true);
                var client = Bralera.VirtualMobile.VirtualMobile.CreateClient(masterSettings.VirtualMobileKeyId, masterSettings.VirtualMobileKeySecret);
                var URLResponse = Bralera.VirtualMobile.VirtualMobile.QueryRecordFileDownloadUrl(client, masterSettings.MobileGroupKey, "", sms_Entity.bind_id, sms_Entity.createtime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                if (URLResponse.Body.Code == "OK")
                {
                    // On success the whole provider response is serialized into the reply, not
                    // just the URL.
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(URLResponse), "操作成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "绑定失败" + URLResponse.Body.Message, HttpStatusCode.NotAcceptable, context);
                }
            }
            else
            {
                // Recording links are only supported for the aliVirtualMobile setting. Every other
                // value falls through to this failure.
                APIUtility.AjaxFail("0", "绑定失败", HttpStatusCode.NotAcceptable, context);
            }
        }
    }
}
