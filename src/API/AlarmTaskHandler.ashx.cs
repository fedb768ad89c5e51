/*
 * Serves a worker app's alarm work-order API: authenticated GET and POST requests are routed by an
 * api key to handlers that list, show, book, confirm and finish orders, each answering through
 * APIUtility.AjaxSuccess or AjaxFail. The four list handlers share one paging and sorting recipe
 * and differ only in the sms_AlarmTaskService query they call. The write handlers check for a
 * WorkOrderID and then load the worker row for the caller's WorkerCode, because its OrganizeName
 * and WorkerName go into the update. Booking can instead be relayed to another server when a
 * config switch is set.
 */
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Handler whose state lives only in the request and the services it creates per call; no field
    /// is shared between requests.
    /// </summary>
    public class AlarmTaskHandler : BaseHandler
    {
        #region 实现
        /// <summary>
        /// Routes read and single-step actions by exact, case-sensitive key; any key not listed
        /// here is passed to the base handler unchanged.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "GetAlarmTaskList":
                    GetAlarmTaskList(user, context);
                    break;
                case "GetDistributeOrder":
                    GetDistributeOrder(user, context);
                    break;
                case "GetDistributeOrderAgain":
                    GetDistributeOrderAgain(user, context);
                    break;
                case "GetCompleteAlarmTaskList":
                    GetCompleteAlarmTaskList(user, context);
                    break;
                case "GetAlarmTaskDetail":
                    GetAlarmTaskDetail(user, context);
                    break;
                case "ConfirmAlarmWorkOrder":
                    ConfirmAlarmWorkOrder(user, context);
                    break;
                default:
                    base.HandleSecureHttpGET(apiKey, user, context);
                    break;
            }
        }

        /// <summary>
        /// Routes the two write actions; other keys fall through to the base POST handling.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "SubmitWorkInfo":
                    SubmitWorkInfo(user, context);
                    break;
                case "ReceiveAlarmWorkOrder":
                    ReceiveAlarmWorkOrder(user, context);
                    break;
                default:
                    base.HandleSecureHttpPOST(apiKey, user, context);
                    break;
            }
        }
        /// <summary>
        /// Records a confirmation time on an existing order and replies with success only when the
        /// update reports at least one affected row.
        /// </summary>
        public void ConfirmAlarmWorkOrder(SecureWorker user, HttpContext context)
        {


            // An empty or missing id fails here before any database lookup.
            string workOrderBH = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderBH))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", context: context);
                return;
            }
            var worker = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode), true);
            sms_AlarmTask model = new sms_AlarmTaskService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderBH), true);
            int result = -1;
            var wob = new sms_AlarmTaskService();
            // A missing row and a row without WorkOrderID are handled alike, so no update is
            // attempted for either.
            if (model?.WorkOrderID == null)
            {
                APIUtility.AjaxFail("0", "工单信息异常", System.Net.HttpStatusCode.NotAcceptable, context: context);
            }
            else
            {

                // One DateTime value feeds both the note text and the stored time, so the two
                // always match.
                DateTime confirmTime = System.DateTime.Now;
                // The stored time is passed as ToString() text in the server's current culture;
                // the 731 code is passed unchanged.
                result = wob.UpdateWorkOrderConfirmTime(workOrderBH, "工单确认时间:"+ confirmTime.ToString(), "731", user.WorkerCode, worker.OrganizeName, confirmTime.ToString());
                if (result > 0)
                    APIUtility.AjaxSuccess("0", "操作成功！", context);

                else
                    APIUtility.AjaxFail("-1", "确认失败,稍后再试", System.Net.HttpStatusCode.NotAcceptable, context);

            }
        }


        /// <summary>
        /// 工单预约
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void ReceiveAlarmWorkOrder(SecureWorker user, HttpContext context)
        {
            // When the UseNetPort setting is "1" the whole request is relayed and nothing below
            // runs locally.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // Builds a form body from the six request fields, joined as received; AppointDate
                // is read with ToString() on this path too.
                var strFrom = "AppointDate=" + context.Request["AppointDate"].ToString() + "&TimeSlot=" + context.Request["TimeSlot"]
                    + "&WorkOrderID=" + context.Request["WorkOrderID"] + "&Remark=" + context.Request["Remark"]
                    + "&token=" + context.Request["token"] + "&api=" + context.Request["api"];
                // The target is the InternatAddress setting plus a fixed handler path.
                var url = GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx";
                // Whatever text the remote server returns is written back as this response.
                var xmlFromStr = WebRequestHelper.PostData(strFrom, url);
                context.Response.Write(xmlFromStr);
            }
            else
            {
                string Remark = context.Request["Remark"];//预约备注
                string workOrderBH = context.Request["WorkOrderID"];
                // The appointment date and time slot are passed on as the strings received.
                var date = context.Request["AppointDate"].ToString();
                var timeSlot = context.Request["TimeSlot"];
                if (string.IsNullOrEmpty(workOrderBH))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", context: context);
                    return;
                }
                var worker = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode), true);
                sms_AlarmTask model = new sms_AlarmTaskService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderBH), true);
                int result = -1;
                var wob = new sms_AlarmTaskService();
                // The status check comes first, but with a null model every model?.Status is null,
                // so a missing order falls through to the next branch; an order with status 617,
                // 786 or 790 gets the message that it is already finished.
                if (model?.Status == "617" || model?.Status == "786" || model?.Status == "790")
                {
                    APIUtility.AjaxFail("0", "工单已完工，请勿重新预约", System.Net.HttpStatusCode.NotAcceptable, context: context);
                }
                else if (model?.WorkOrderID == null)
                {
                    APIUtility.AjaxFail("0", "工单信息异常", System.Net.HttpStatusCode.NotAcceptable, context: context);

                }
                else
                {
                    // The note written with the update reads as worker name, the booking label,
                    // the date, the slot label and slot, a semicolon, then the remark; status 613
                    // and the date and slot are stored too.
                    result = wob.UpdateWorkOrderMicro(workOrderBH, worker.WorkerName + "师傅预约:" + date.ToString() + " 时段为:" + timeSlot + ";" + Remark, "613", user.WorkerCode, worker.OrganizeName, date, timeSlot);
                    if (result > 0)
                        APIUtility.AjaxSuccess("0", "操作成功！", context);
  
                    else
                        APIUtility.AjaxFail("-1", "预约失败,稍后再试", System.Net.HttpStatusCode.NotAcceptable, context);
                }
            }
        }

        /// <summary>
        /// 修理工查询工单列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetAlarmTaskList(SecureWorker user, HttpContext context)
        {

            // Defaults of 10 rows and page 1 apply whenever CheckNum yields 0, so pageSize=0 still
            // returns 10 rows.
            int pageSize = 10;
            int pageNum = 1;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            // A sort column must pass IsSortColumn, else AppointedTime is used.
            string sortWord = context.Request["sortWord"];
            if (string.IsNullOrEmpty(sortWord) || !IsSortColumn(sortWord)) sortWord = "AppointedTime";
            //排序方向
            string sort = context.Request["sort"];
            // Only "1" means descending; "0", a missing value or anything else means ascending.
            if (sort == "0") sort = "asc";
            else if (sort == "1") sort = "desc";
            else sort = "asc";
            // The service receives an order clause such as "AppointedTime desc".
            var mod = new sms_AlarmTaskService().GetWorkAppiontList(user.WorkerCode,pageNum, pageSize, sortWord + " " + sort);
            // A null result is replaced by an empty list so the client always receives a JSON
            // array.
            if (mod == null) mod = new List<object>();
            // The serialized list travels as the first argument to AjaxSuccess.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(mod), "操作成功！", context);
        }

        /// <summary>
        /// 修理工查询派发工单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetDistributeOrder(SecureWorker user, HttpContext context)
        {

            // Same paging and sort handling as GetAlarmTaskList; only the service query differs.
            int pageSize = 10;
            int pageNum = 1;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            string sortWord = context.Request["sortWord"];
            if (string.IsNullOrEmpty(sortWord) || !IsSortColumn(sortWord)) sortWord = "AppointedTime";
            //排序方向
            string sort = context.Request["sort"];
            if (sort == "0") sort = "asc";
            else if (sort == "1") sort = "desc";
            else sort = "asc";
            var mod = new sms_AlarmTaskService().GetDistributeOrder(user.WorkerCode, pageNum, pageSize, sortWord + " " + sort);
            if (mod == null) mod = new List<object>();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(mod), "操作成功！", context);
        }
        /// <summary>
        /// Same paging and sort handling as the other list handlers, using the
        /// GetDistributeOrderAgain query.
        /// </summary>
        public void GetDistributeOrderAgain(SecureWorker user, HttpContext context)
        {

            int pageSize = 10;
            int pageNum = 1;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            string sortWord = context.Request["sortWord"];
            if (string.IsNullOrEmpty(sortWord) || !IsSortColumn(sortWord)) sortWord = "AppointedTime";
            //排序方向
            string sort = context.Request["sort"];
            if (sort == "0") sort = "asc";
            else if (sort == "1") sort = "desc";
            else sort = "asc";
            var mod = new sms_AlarmTaskService().GetDistributeOrderAgain(user.WorkerCode, pageNum, pageSize, sortWord + " " + sort);
            if (mod == null) mod = new List<object>();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(mod), "操作成功！", context);
        }


        /// <summary>
        /// 修理工查询已完成工单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetCompleteAlarmTaskList(SecureWorker user, HttpContext context)
        {

            // Same paging and sort handling as the other list handlers, using the completed-orders
            // query.
            int pageSize = 10;
            int pageNum = 1;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            string sortWord = context.Request["sortWord"];
            if (string.IsNullOrEmpty(sortWord) || !IsSortColumn(sortWord)) sortWord = "AppointedTime";
            //排序方向
            string sort = context.Request["sort"];
            if (sort == "0") sort = "asc";
            else if (sort == "1") sort = "desc";
            else sort = "asc";
            var mod = new sms_AlarmTaskService().GetCompleteWorkAppiontList(user.WorkerCode, pageNum, pageSize, sortWord + " " + sort);
            if (mod == null) mod = new List<object>();
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(mod), "操作成功！", context);
        }

        /// <summary>
        /// Assembles one order's detail: the order row, products, phone entries, info rows, service
        /// logs and filter data, returned as one JSON object.
        /// </summary>
        public void GetAlarmTaskDetail(SecureWorker user, HttpContext context)
        {
            // Site settings decide below how phone numbers are shown.
            SiteSettings config = SettingsManager.GetMasterSettings(false);
            var workOrderBH = context.Request["WorkOrderID"];

            var workOrder = new sms_AlarmTaskService().GetDetail(workOrderBH);
            var productsService = new sms_WorkOrderProductsService();
            List<object> accDt = new List<object>();

            if (workOrder == null)
            {
                APIUtility.AjaxFail("0", "工单信息异常", System.Net.HttpStatusCode.NotAcceptable, context: context);
            }
            else
            {
                // IsFinished must run before the next line, because it needs the raw status code
                // that is then overwritten with its display text.
                string isFinished = new sms_WorkOrderService().IsFinished(workOrder.Status);
                workOrder.Status = new sys_codeService().GetTextByCode(workOrder.Status);

                // Products are looked up by ContactID when present, otherwise by WorkOrderID; only
                // the second case rewrites picture paths.
                if (!string.IsNullOrEmpty(workOrder.ContactID))
                    accDt = productsService.GetDynamicList( ParamQuery.Instance().Select(" (select Text from sys_code where Code=Brand) as BrandName,(select Text from sys_code where Code=UsedType) as UsedTypeName,GoodNo,Model,Name,ProductPic ").From(" sms_WorkOrderProducts ")
                        .AndWhere("BillNo", workOrder.ContactID));
                else
                {
                    accDt = productsService.GetDynamicList(ParamQuery.Instance().Select(" (select Text from sys_code where Code=Brand) as BrandName,(select Text from sys_code where Code=UsedType) as UsedTypeName,GoodNo,Model,Name,ProductPic ").From(" sms_WorkOrderProducts ")
                        .AndWhere("BillNo", workOrder.WorkOrderID));

                    // For each product, a non-empty pic from sms_material with a matching
                    // MaterialCode replaces ProductPic.
                    foreach (dynamic item in accDt)
                    {
                        string pic = new sms_materialService().GetField<string>(ParamQuery.Instance().Select("pic").From("[dbo].[sms_material]").AndWhere("MaterialCode", item.GoodNo));
                        if (!string.IsNullOrEmpty(pic))
                        {
                            // The ProductImg config value is prefixed and every "Upload" is
                            // removed from the path, so "Upload/p/a.jpg" becomes the prefix plus
                            // "/p/a.jpg".
                            item.ProductPic = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg") + pic.Replace("Upload", "");
                        }
                    }
                }
                List<object> phoneNums = new List<object>();

                // Joins the four number fields with commas; a null field becomes an empty piece,
                // so splitting yields at least four entries.
                string temp = workOrder.Mobile + ",";
                temp += workOrder.Tel + ",";
                temp += workOrder.Phone + ",";
                temp += workOrder.SpareMobile;

                // callState is compared below with each number to set IsNotJM.
                var callState = new sms_CallInfoListService().GetCallListState(workOrder.Mobile, workOrder.Tel, workOrder.Phone, workOrder.SpareMobile);

                int i = 0;

                // Walks the split pieces in order: Mobile, Tel, Phone, SpareMobile.
                while (i < temp.Split(',').Length)
                {
                    string phone = temp.Split(',')[i];
                    // With MobileSecret set to "true", empty pieces are skipped and each number is
                    // shown masked alongside the raw one.
                    if (!string.IsNullOrEmpty(config.MobileSecret) && config.MobileSecret == "true")
                    {
                        if (!string.IsNullOrEmpty(phone))
                        {
                            // Every run of 3+4+4 digits keeps its first three and last four
                            // digits, so 13812345678 gives 138****5678; shorter numbers pass
                            // through unchanged.
                            string Phone = System.Text.RegularExpressions.Regex.Replace(phone, "(\\d{3})\\d{4}(\\d{4})", "$1****$2");
                            // IsNotJM is true only for a number equal to a non-empty callState.
                            if (!string.IsNullOrEmpty(callState) && phone == callState)
                                phoneNums.Add(new { PhoneJM = Phone, Phone = phone, IsNotJM = true });
                            else
                                phoneNums.Add(new { PhoneJM = Phone, Phone = phone, IsNotJM = false });
                        }
                    }
                    else if (!string.IsNullOrEmpty(config.CurrentSite) && config.CurrentSite == "QuanWo")
                    {
                        string temp1 = phone;
                        // Only when the trimmed number has at least 11 characters is it filtered
                        // with FilterSpecial and cut to its first 11 characters; shorter ones stay
                        // as received.
                        if (!string.IsNullOrEmpty(phone) && phone.Trim().Length >= 11)
                        {
                            temp1 = ApiUtils.FilterSpecial(phone);
                            if (temp1.Length >= 11)
                            {
                                temp1 = temp1.Substring(0, 11);
                            }
                        }
                        phoneNums.Add(new { PhoneJM = temp1, Phone = temp1, IsNotJM = false });
                    }
                    else {
                        // With neither setting, each piece, empty or not, is added as received.
                        phoneNums.Add(new { PhoneJM = phone, Phone = phone, IsNotJM = false });
                    }
                    i++;
                }

                // These lookups use the requested id rather than the loaded order's id.
                List<object> workOrderInfos = new sms_WorkOrderInfoService().GetDynamicList(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderBH));
                List<object> serviceLogs = new sms_serviceLogService().GetWorkOrderService(workOrderBH);
                var workOrderInfo = new sms_WorkOrderInfoService().GetWorkOrderInfo(workOrderBH);
                string consumerID = workOrder.ConsumerID;
                // Devices for this order, worker and consumer feed the filter lookup on the next
                // line.
                List<object> devices = new sms_WorkOrderMaterialsService().GetWorkOrderDevice(workOrderBH, user.WorkerCode, consumerID);
                List<object> filterList = new sms_DeviceSearchService().GetLastFilterListYearByAlarm(devices, consumerID, workOrderBH);

                // The status in WorkOrder is already display text here, while IsFinished holds the
                // result computed from the code.
                var data = new
                {
                    WorkOrder = workOrder,
                    WorkOrderInfos = workOrderInfos,
                    IsFinished = isFinished,
                    WorkOrderProducts = accDt,
                    ServiceLogs = serviceLogs,
                    WorkOrderInfo = workOrderInfo,
                    FilterList = filterList,
                    Mobile = phoneNums
                };
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
            }
        }

        /// <summary>
        /// 提交工单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SubmitWorkInfo(SecureWorker user, HttpContext context)
        {

            // Saves submitted work info and then completes the order; an empty id fails before
            // anything is read.
            string workOrderBH = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderBH))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", context: context);
                return;
            }
            
            string JsonText = context.Request["msg"];
            string remark = context.Request["remark"];
            // msg is parsed without a target type, so the service receives Json.NET's generic
            // token structure.
            var data = JsonConvert.DeserializeObject(JsonText);
            // A non-empty return string is an error message that is sent to the client as is, and
            // completion is then skipped.
            var result = new sms_WorkOrderInfoService().SubWorkInfoMsgMicro_Task(workOrderBH, user.WorkerCode, data, remark);
            if (!string.IsNullOrEmpty(result))
            {
                APIUtility.AjaxFail("-1", result, System.Net.HttpStatusCode.NotAcceptable, context: context);
                return;
            }
            // Completion runs only after the info step returns an empty string; it takes the
            // worker's name and organization.
            var worker =new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode",user.WorkerCode), true);
            var obj = new sms_AlarmTaskService().Complete(workOrderBH, user.WorkerName, worker.OrganizeName);
            // Success requires a positive result from Complete; zero or less gives the generic
            // system error.
            if (obj > 0) APIUtility.AjaxSuccess("0", "操作成功！", context);
            else
            {
                APIUtility.AjaxFail("0", "系统错误,请稍后再试或联系管理员！", System.Net.HttpStatusCode.NotAcceptable, context: context);
            }
        }
        #endregion

        #region 辅助
        /// <summary>
        /// Returns false, so the instance is not marked for reuse across requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Guards the sort column that is inserted into the order clause.
        /// </summary>
        private static bool IsSortColumn(string name)
        {
            // Accepts one word or two words joined by a dot, such as "AppointedTime" or
            // "t.AppointedTime"; spaces, commas and brackets fail, so "AppointedTime desc" is
            // rejected.
            return Regex.IsMatch(name, @"^\w+(\.\w+)?$");
        }
        #endregion
    }
}
