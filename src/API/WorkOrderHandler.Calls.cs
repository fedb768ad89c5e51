/*
 * Handles three work-order requests from a worker client. Each one reads its parameters from the
 * HttpContext request and ends with one AjaxSuccess or AjaxFail reply. DialKeFu lets an operation
 * go ahead unless virtual numbers are on in site settings and the virtual-mobile binding service
 * finds no qualifying dial by the worker to the order's contact numbers. GetBookingTime builds a
 * fixed list of booking tabs, two status tabs and eight day-of-month tabs, and returns it as JSON.
 * CallConsumer stores a call record for the order through the work-order service.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;


namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {

        /// <summary>
        /// 主动拨打客服
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void DialKeFu(SecureWorker user, HttpContext context)
        {
            var workerOrderID = context.Request["WorkOrderID"];
            var brandID = context.Request["consumerbrand"];
            // Without a work order ID the request stops here with a 406 reply, before any settings
            // or database lookups run.
            if (string.IsNullOrEmpty(workerOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            SiteSettings st = SettingsManager.GetMasterSettings(false);
            view_WorkOrder orderModel = new view_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", workerOrderID));

            string mode = new sms_workerService().GetField<string>(ParamQuery
                .Instance()
                .Select("count(*)")
                .AndWhere("workercode", user.WorkerCode).AndWhere("", "(IsStationLeader=1 or IsStationLeaderTwo=1)", Cp.SQL));

            dynamic workOrder = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("*")
                .AndWhere("", "ServicePoint like '04010203%'", Cp.SQL)
                .AndWhere("workorderid", workerOrderID));

            // A missing row and a null IsReject both leave the flag false, so only an order
            // explicitly marked rejected skips the dial check.
            bool isReject = false;
            if (workOrder != null && workOrder.IsReject != null)
            {
                isReject = workOrder.IsReject;
            }

            // The dial check runs only when the VirtualMobile setting is the exact string "true"
            // and the order matched the ServicePoint filter above. Otherwise the method falls
            // through to success.
            if (st.VirtualMobile != null && st.VirtualMobile == "true" && workOrder != null && !isReject)
            {
                string id = orderModel.Mobile;
                string tel = orderModel.Tel;
                string phone = orderModel.Phone;

                // The order's Mobile, Tel and Phone are all passed, so a dial to any of them can
                // be matched for this worker and order.
                bool temp = new sms_VirtualMobileBindService().GetDetailIsDial(user.WorkerCode,id,tel,phone, workerOrderID, "0");
                if (!temp)
                {
                    APIUtility.AjaxFail("0", "你未拨打电话或通话时长小于10秒，不能进行当前操作", System.Net.HttpStatusCode.NotAcceptable, context);
                        return;
                }
            }
            // Reached when the check is switched off, does not apply to this order, or has passed.
            APIUtility.AjaxSuccess("1", "操作成功！", context);
            return;
        }

        /// <summary>
        /// 获取预约年月
        /// </summary>
        /// <returns></returns>
        public void GetBookingTime(HttpContext context)
        {
            // Keys become the tab labels (code) and values the offsets sent back (value). The
            // values -1 and -2 mark the status tabs, and 0 to 7 are days ahead of today.
            Dictionary<string, string> tabs = new Dictionary<string, string>();
            tabs.Add("未预约", "-1");
            tabs.Add("已超期", "-2");
            // Only the day of month is used, so labels wrap at month ends. On the 30th of a 31-day
            // month they read 30, 31, 1, 2, 3, 4, 5, 6 for offsets 0 to 7.
            tabs.Add(DateTime.Now.Day.ToString() ?? "", "0");
            tabs.Add(DateTime.Now.AddDays(1).Day.ToString() ?? "", "1");
            tabs.Add(DateTime.Now.AddDays(2).Day.ToString() ?? "", "2");
            tabs.Add(DateTime.Now.AddDays(3).Day.ToString() ?? "", "3");
            tabs.Add(DateTime.Now.AddDays(4).Day.ToString() ?? "", "4");
            tabs.Add(DateTime.Now.AddDays(5).Day.ToString() ?? "", "5");
            tabs.Add(DateTime.Now.AddDays(6).Day.ToString() ?? "", "6");
            tabs.Add(DateTime.Now.AddDays(7).Day.ToString() ?? "", "7");

            var result = new List<dynamic>();
            foreach (var list in tabs)
            {
                dynamic modkey = new ExpandoObject();
                modkey.value = list.Value;
                modkey.code = list.Key;    
                result.Add(modkey);
            }

            if (tabs.Count > 0)
            {
                // The serialized list is sent in the code argument of AjaxSuccess, not in the
                // message.
                APIUtility.AjaxSuccess($"{Bralera.Utils.JsonAllStringConvert.SerializeObject(result)}", "操作成功！", context);
                return;
            }
            else 
            { 
                APIUtility.AjaxFail("-1", "记录失败", System.Net.HttpStatusCode.NotAcceptable, context); 
                return; 
            }
        }

        /// <summary>
        /// 记录客服拨打记录
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CallConsumer(SecureWorker user, HttpContext context)
        {
            var workerOrderID = context.Request["WorkOrderID"];
            var tel = context.Request["Tel"];

            if (string.IsNullOrEmpty(workerOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Any positive count from RecordCallTel counts as recorded, and zero or negative gives
            // a 406 failure. Tel is forwarded as received, even when it is absent.
            int temp = new sms_WorkOrderService().RecordCallTel(workerOrderID, tel, user.WorkerCode);
            if (temp > 0)
            {
                APIUtility.AjaxSuccess("0", "记录成功！", context);
                return;
            }
            else
            {
                APIUtility.AjaxFail("-1", "记录失败", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
        }
    }
}
