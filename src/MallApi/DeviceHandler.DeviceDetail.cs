/*
 * Part of the mall API's DeviceHandler: each method reads query or form values from the
 * HttpContext request, calls a data service for device records, consumers, review logs or system
 * codes, and writes the reply through APIUtility. Most replies are serialized with
 * JsonAllStringConvert before being sent. Only GetDeviceFilterList and GetMaintainLog run
 * checkParam against the sign before querying; the other methods read their parameters directly.
 * No fields are kept here, so the methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
	public partial class DeviceHandler : MallBaseHandler
	{

		public void GetDeviceDetail(HttpContext context, string sign)
		{
            HttpRequest request = context.Request;
                // A missing Mobile value becomes an empty string, while DeviceNo is passed on as
                // it stands and may be null.
                string mobile = request["Mobile"] ?? "";
                sms_DeviceRecordService ds = new sms_DeviceRecordService();
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ds.GetDeviceRecordDetail(request["DeviceNo"], mobile)), "操作成功", context);
		}

        public void UpdateDeviceDetail(HttpContext context, string sign)
        {
            HttpRequest request = context.Request;

            sms_DeviceRecordService ds = new sms_DeviceRecordService();
            string deviceid = request["deviceid"];
            // A missing days value falls back to "0", but a value that is not an integer makes
            // Convert.ToInt32 throw before any update runs.
            string span = request["days"] ?? "0";
            int cnt = ds.UpdateDeviceRecordDetail(deviceid, Convert.ToInt32(span));

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(cnt), "操作成功", context);
        }

        public void UpdateConsumerWeiXin(HttpContext context, string sign)
        {
            HttpRequest request = context.Request;

                sms_ConsumerService cs = new sms_ConsumerService();
                string mobile = request["mobile"];
                string openid = request["openid"];
                string name = request["name"];
                string unionId = request["unionid"] ?? "";
                int cnt = cs.UpdateConsumerWeiXin(mobile, openid, name, unionId);
                // Results 0 and 1 count as success, and -1 and -2 get their own messages, all
                // through AjaxSuccess with the code as data, so clients must read the code to tell
                // failure apart. Any other result matches no case, and this method then sends
                // nothing itself.
                switch (cnt)
                {
                    case 0:
                    case 1:
                        APIUtility.AjaxSuccess(cnt.ToString(), "操作成功", context);
                        break;
                    case -2:
                        APIUtility.AjaxSuccess(cnt.ToString(), "出现异常，导致操作失败", context);
                        break;
                    case -1:
                        APIUtility.AjaxSuccess(cnt.ToString(), "该微信账号绑定的用户数量过多，不允许再注册，请规范化处理", context);
                        break;
                }
        }
        public void RemoveConsumerWeiXin(HttpContext context, string sign)
        {
            HttpRequest request = context.Request;

            sms_ConsumerService cs = new sms_ConsumerService();
            string mobile = request["mobile"];
            string openid = request["openid"];
            string name = request["name"];
            // The count from the service is returned unchanged as text, whatever its value.
            int cnt = cs.RemoveConsumerWeiXin(mobile, openid, name);

            APIUtility.AjaxSuccess(cnt.ToString(), "操作成功", context);
        }

        /// <summary>
        /// 获取产品的筛选列表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetDeviceFilterList(HttpContext context, string sign)
        {
            Dictionary<string, int> list = new Dictionary<string, int>();
            list.Add("DeviceNo", 1);
            list.Add("NonceStr", 1);

            // checkParam checks the listed parameter names against the request and the sign. Any
            // non-empty message aborts the call with 406 NotAcceptable before the service is
            // touched.
            string msg = checkParam(list, context, sign);
            if (!string.IsNullOrEmpty(msg))
            {
                APIUtility.AjaxFail("0", msg, HttpStatusCode.NotAcceptable, context);
                return;
            }

            HttpRequest request = context.Request;

            sms_DeviceRecordService ds = new sms_DeviceRecordService();

            var dy = ds.GetDeviceFilterList(request["DeviceNo"]);
            // The result goes to AjaxSuccess as returned, without the JsonAllStringConvert step
            // the other methods use.
            APIUtility.AjaxSuccess(dy, "操作成功", context);
        }

        /// <summary>
        /// 获取保养的日志
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        protected void GetMaintainLog(HttpContext context, string sign)
        {
            Dictionary<string, int> list = new Dictionary<string, int>();
            list.Add("ClientID", 1);
            list.Add("ProID", 1);
            list.Add("NonceStr", 1);

            string msg = checkParam(list, context, sign);
            if (!string.IsNullOrEmpty(msg))
            {
                APIUtility.AjaxFail("0", msg, HttpStatusCode.NotAcceptable, context);
                return;
            }

            HttpRequest request = context.Request;

            // The service comes from GetInstance rather than new, and only ProID reaches the log
            // lookup.
            sms_MallConsumerMapService mcm = sms_MallConsumerMapService.GetInstance();

            var dy = mcm.GetMaintainLog(request["ProID"]);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dy), "操作成功", context);

        }

        protected void SubmitMaintainReservation(HttpContext context, string sign)
        {
            try
            {
                HttpRequest request = context.Request;
                string deviceno = request["deviceNo"];
                string maintainId = request["maintainId"];
                string workerId = request["workerId"];
                string remark = request["remark"];
                string date = request["date"];
                string textarea = request["textarea"];
                string requestId = request["requestId"];
                string orderUnid = request["orderNumber"];
                sms_ReviewLogService mcm = new sms_ReviewLogService();
                // The value the service returns is sent back under the key requestId.
                string result = mcm.SubmitMaintainReservation(maintainId, workerId, remark, date, textarea, orderUnid);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { requestId = result }), "操作成功", context);
            }
            catch (Exception ex)
            {
                // A failure is still written through AjaxSuccess, with the exception text under
                // msg and a failure message, so callers cannot rely on the HTTP status to spot it.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { msg = ex.Message }), "操作失败", context);

            }

        }

        /// <summary>
        /// 获取用户好评差评列表
        /// </summary>
        /// <param name="context"></param>
        public void GetUserEvaluation(HttpContext context)
        {
            sys_codeService cs = new sys_codeService();
            // Only enabled UserEvaluation codes with a non-empty ParentCode are loaded, sorted by
            // Seq.
            var dy = cs.GetDynamicList(ParamQuery.Instance()
                .Select("Code as value,Text as text,ParentCode")
                .From("sys_code")
                .AndWhere("CodeType", "UserEvaluation")
                .AndWhere("IsEnable", 1)
                .AndWhere("", "ParentCode <>''", Cp.SQL)
                .OrderBy("Seq asc "));
            // GroupBy keeps the Seq order inside each group. Rows whose ParentCode is 3000 land in
            // goods, those with 3001 in bads, and any other parent code is dropped; for example,
            // two 3000 rows and one 3002 row give two goods and no bads.
            var gr = dy.GroupBy(p => p.ParentCode).ToList();
            List<Object> goods = new List<object>();
            List<Object> bads = new List<object>();
            gr.ForEach(p =>
            {
                if (p.Key == "3000")
                {
                    goods.AddRange(p);
                }
                else if (p.Key == "3001")
                {
                    bads.AddRange(p);
                }
            });

            // The response keys are goood and bad exactly as spelled, so renaming either changes
            // what clients receive.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                goood=goods,
                bad=bads
            }), "操作成功", context);
        }

        public void MyDevices(HttpContext context)
        {
            HttpRequest request = context.Request;
            string mobile = request["mobile"];
            // deviceno and type default to empty strings when absent, while mobile may reach
            // GetMyDevices as null.
            string deviceno = request["deviceno"] ?? "";
            string type = request["type"] ?? "";
            string appId = request["APPID"] ?? "";
            //根据机器号查询绑定的设备
            string select_sql = @"";
            sms_DeviceRecordService ds = new sms_DeviceRecordService();
            var dy = ds.GetMyDevices(mobile, deviceno, type, select_sql);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dy), "操作成功", context);
        }

    }
}
