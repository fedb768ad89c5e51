/*
 * Sends a binding request for the virtual number stored against a work order: it loads the binding
 * by the request's WorkOrderID, signs the call parameters, posts them as JSON to the number-pool
 * endpoint, then writes the response code and message back to the record. The signed set and the
 * posted body must hold the same values.
 */
#pragma warning disable CS8362
#pragma warning disable CS1998

using System;
using System.Collections;
using System.Web;

using Bralera.Models;
using Bralera.Utils;

using Bralera.Core;
using Newtonsoft.Json;




namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        #region BindingSecond 绑定中间号
        /// <summary>
        /// 绑定中间号
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="context">上下文</param>
        protected void BindingSecond(SecureWorker user, HttpContext context)
        {

            //方法必填入参
            string WorkOrderID = context.Request["WorkOrderID"];//业务辅助参数--工单ID                                          
            string turl = "http://api.1ketong.com:81/ykt-pool/number/axb/binding_second";
            string appKey = "YOUR_APP_KEY";
            string corpKey = "YOUR_CORP_KEY";
            //系统公共参数
            Hashtable apiParaArr = new Hashtable();

            string ts = GetCurrentTimeUnix().ToString();


            // The lookup must yield a record with a non-empty bind_id, since that id is signed,
            // sent and used to pick the record to update.
            var bindinfo= new sms_VirtualMobileBindService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID));
            if(bindinfo == null || string.IsNullOrEmpty(bindinfo.bind_id))
            {
                APIUtility.AjaxFail("0", "找不到绑定信息", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            
            
            //入参(Request)
            setParameter(apiParaArr, "corp_key", corpKey);
            setParameter(apiParaArr, "bind_id", bindinfo.bind_id);
            // The same 18000 goes into the signature, the body and the stored expiration; changing
            // one alone breaks the match.
            setParameter(apiParaArr, "expiration", 18000.ToString());
            setParameter(apiParaArr, "ts", ts);
            //签名
            String sign = createSign(apiParaArr, context, appKey);
            // The body is built by string concatenation, so values are not JSON-escaped; the
            // signature comes from the parameter table, not from this string.
            String body = "{\"sign\":\"" + sign
                    + "\",\"expiration\":\"" + 18000.ToString()
                    + "\",\"bind_id\":\"" + bindinfo.bind_id
                    + "\",\"ts\":\"" + ts
                    + "\",\"corp_key\":\"" + corpKey + "\"}";
            String jsonStr = WebRequestHelper.PostJsonDataMobile(body, turl);
            // A response lacking "code" or "message" makes the update below fail; the new message
            // is written ahead of the stored msg, so messages build up.
            dynamic bobj =  JsonConvert.DeserializeObject(jsonStr);

            //更新绑定记录的有效时间
            new Bralera.Models.sms_VirtualMobileBindService().Update(Bralera.Core.ParamUpdate.Instance()
            .Column("expiration", 18000.ToString()) 
            .Column("code" , bobj["code"].ToString())
            .Column("msg", bobj["message"].ToString() + bindinfo.msg)
            .AndWhere("bind_id", bindinfo.bind_id));
            // The raw response text is passed back, serialized as a string.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(jsonStr), "操作成功", context);

        }
        #endregion
    }
}
#pragma warning restore CS8362
#pragma warning restore CS1998
