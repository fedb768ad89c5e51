/*
 * Serves worker-facing work order endpoints: paged service log search and per-order log history,
 * withdrawing a pause (pending) application, switching an order's repair type or service type,
 * producing a numeric code for an order's product line, recording an invoice request, and pausing
 * an order. Every method reads its inputs from the request and answers through
 * APIUtility.AjaxSuccess or AjaxFail. RepairTypeChange and PausedWorkOrder check a site or port
 * setting first, which can end the call early or send it to a remote endpoint. The repair and
 * service type paths look up a top-level fault reason for the product's brand before delegating
 * the change to sms_WorkOrderFieldService.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Searches the current worker's service logs by keyword, with optional date bounds and
        /// paging. A missing key fails at once with NotAcceptable.
        /// </summary>
        public void GetWorkOrderLog(SecureWorker user, HttpContext context)
        {
            string key = context.Request["key"];
            if (string.IsNullOrEmpty(key))
            {
                APIUtility.AjaxFail("0", "请输入关键字！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            DateTime? startDate = null;
            DateTime? endDate = null;
            int pagesize = 10;
            int pagenm = 1;
            // A pageSize or pageNum for which CheckNum gives 0 keeps the default: with no pageNum,
            // page 1 of 10 rows is returned.
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenm = CheckNum(context.Request["pageNum"]) == 0 ? pagenm : CheckNum(context.Request["pageNum"]);
            // Convert.ToDateTime throws on text it cannot parse, so a malformed StartDate or
            // EndDate ends the request with an exception rather than an AjaxFail.
            if (!string.IsNullOrEmpty(context.Request["StartDate"]))
                startDate = Convert.ToDateTime(context.Request["StartDate"]);
            if (!string.IsNullOrEmpty(context.Request["EndDate"]))
                endDate = Convert.ToDateTime(context.Request["EndDate"]);
                
                    // The worker's code is passed so the search only covers that worker's logs.
                    var data = new sms_serviceLogService().GetServiceLog(user.WorkerCode, key, startDate, endDate, pagesize, pagenm);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }
        /// <summary>
        /// Returns every service log row for one work order, newest OperateDate first, and fails
        /// with NotAcceptable when WorkOrderID is empty.
        /// </summary>
        public void GetWorkOrderLogDetail(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];

            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            var res = new sms_serviceLogService().GetDynamicList(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID).OrderBy(" OperateDate desc "));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(res), "操作成功！", context);
        }

        /// <summary>
        /// Withdraws a pending (pause) application for the order given in the ID parameter. Any
        /// positive count from the log service is reported as success, and zero or less as a
        /// failure to retry later.
        /// </summary>
        protected void RecoveryPendingApply(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["ID"];
            sms_WorkOrderService workorderService = new sms_WorkOrderService();
            sms_WorkOrder workorder = workorderService.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
            int res = new sms_serviceLogService().RecoveryPendingApply(workorder, user);
            if (res > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "撤销失败,请稍后重试！", HttpStatusCode.NotAcceptable, context);
            }
        }
        #region 维修类型转换
        /// <summary>
        /// Changes an order's repair type and, failing that, its service type, writing the response
        /// itself and also returning whether a change took effect. The first phase runs only when
        /// the requested repair type differs from the stored one. The second phase runs only if the
        /// first produced no change.
        /// </summary>
        public bool RepairTypeChange(SecureWorker user, HttpContext context)
        {
            string RepairType = context.Request["RepairType"];
            string ServiceType = context.Request["ServiceType"];
            string WorkOrderID = context.Request["WorkOrderID"];
            bool result = false;
            //记录请求内容

            var res = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "order")
                     .Column("errortime", System.DateTime.Now).Column("errorlevel", WorkOrderID).Column("errormessage", RepairType + "," + ServiceType));

            // On the MelraVio site every conversion is refused before any lookup, though the
            // request has already been logged above.
            var site = SettingsManager.GetMasterSettings(false);
            if (!string.IsNullOrEmpty(site.CurrentSite) && site.CurrentSite == "MelraVio")
            {

                APIUtility.AjaxFail("0", "暂不支持服务类型转换,联系客服处理", HttpStatusCode.NotAcceptable, context);
                return result;
            }
            if (!string.IsNullOrEmpty(RepairType) && !string.IsNullOrEmpty(ServiceType))
            {
                sms_WorkOrderService service = new sms_WorkOrderService();
                sms_WorkOrder workorder = service.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
                // The order is reloaded with the true flag, and an empty WorkOrderID on the result
                // is treated as not found.
                if (!string.IsNullOrEmpty(workorder.WorkOrderID))
                {
                    if (workorder.RepairType != RepairType)
                    {

                        // Only the product brand is selected. It picks the top-level fault reason
                        // (ParentCode empty or null) for that brand and the new repair type, which
                        // becomes the order's FailurePhenomenon.
                        sms_WorkOrderProducts products = new sms_WorkOrderProductsService().GetModel(ParamQuery.Instance().Select("Brand").AndWhere("billno", WorkOrderID), true);
                        sys_faultReason reasonCode = new sys_faultReasonService().GetModel(ParamQuery.Instance().AndWhere("Brand", products.Brand)
                            .AndWhere("RepairType", RepairType).AndWhere("ParentCode", "(ParentCode='' or ParentCode is  null)", Cp.SQL), true);
                        workorder.FailurePhenomenon = reasonCode.Code;
                        // Each supported old/new pair of repair codes calls RepairTypeChange with
                        // its own flag value; a pair not listed here leaves result false.
                        if (workorder.RepairType == "1805" && RepairType == "1932")
                        {
                            bool fromCleanToInstallRepairType = true;
                            result = new sms_WorkOrderFieldService().RepairTypeChange(user, workorder.WorkOrderID, workorder.RepairType, RepairType, fromCleanToInstallRepairType, workorder);
                        }
                        if (workorder.RepairType == "1932" && RepairType == "1805")
                        {
                            bool fromInstallToCleanRepairType = false;
                            result = new sms_WorkOrderFieldService().RepairTypeChange(user, workorder.WorkOrderID, workorder.RepairType, RepairType, fromInstallToCleanRepairType, workorder);
                        }
                        if (workorder.RepairType == "1932" && RepairType == "496310")
                        {
                            bool fromInstallToClearRepairType = true;
                            result = new sms_WorkOrderFieldService().RepairTypeChange(user, workorder.WorkOrderID, workorder.RepairType, RepairType, fromInstallToClearRepairType, workorder);
                        }

                        if (workorder.RepairType == "1803" && RepairType == "494275")
                        {
                            bool fromRepairToDetectRepairType = false;
                            result = new sms_WorkOrderFieldService().RepairTypeChange(user, workorder.WorkOrderID, workorder.RepairType, RepairType, fromRepairToDetectRepairType, workorder);
                        }

                        // These four target codes go through RepairTypeChangeAndWorkOrderInfo with
                        // changeWorkOrderInfo false, whatever the current repair type.
                        if (RepairType == "4515" || RepairType == "19362" || RepairType == "4516" || RepairType == "29362")
                        {
                            bool changeWorkOrderInfo = false;
                            // On ZALVOTO a request for 19362 is sent as 29362. The local
                            // RepairType keeps the new value, so the service type phase below sees
                            // 29362.
                            if (site.CurrentSite == "ZALVOTO" && RepairType == "19362")
                            {
                                RepairType = "29362";
                            }
                            result = new sms_WorkOrderFieldService().RepairTypeChangeAndWorkOrderInfo(user, workorder.WorkOrderID, workorder.RepairType, RepairType, changeWorkOrderInfo, workorder);
                        }
                    }
                }
            }
            if (result)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
                return result;
            }


            // Service type phase: the order is fetched again, so the FailurePhenomenon set above
            // is not carried here.
            if (!string.IsNullOrEmpty(RepairType) && !string.IsNullOrEmpty(ServiceType))
            {
                sms_WorkOrderService service = new sms_WorkOrderService();
                sms_WorkOrder workorder = service.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
                // Switching from service type 118 to 117 takes the fault reason for repair type
                // 1932 and passes isMaintenanceSwitch true.
                if (workorder.ServiceType == "118" && ServiceType == "117")
                {
                    sms_WorkOrderProducts products = new sms_WorkOrderProductsService().GetModel(ParamQuery.Instance().AndWhere("billno", WorkOrderID), true);
                    sys_faultReason reasonCode = new sys_faultReasonService().GetModel(ParamQuery.Instance().AndWhere("Brand", products.Brand)
                        .AndWhere("ServiceType", ServiceType).AndWhere("RepairType", "1932").AndWhere("ParentCode", "(ParentCode='' or ParentCode is  null)", Cp.SQL), true);
                    workorder.FailurePhenomenon = reasonCode.Code;
                    bool isMaintenanceSwitch = true;
                    result = new sms_WorkOrderFieldService().ServiceTypeChange(user, workorder.WorkOrderID, workorder.ServiceType, ServiceType, isMaintenanceSwitch, workorder);
                }
                // This case tests the order's repair type, not its current service type. With
                // repair type 1932 and a request for 118, it uses the fault reason for repair type
                // 1803 and passes isMaintenanceSwitch false. It cannot overlap the case above,
                // which needs 117.
                if (workorder.RepairType == "1932" && ServiceType == "118")
                {
                    sms_WorkOrderProducts products = new sms_WorkOrderProductsService().GetModel(ParamQuery.Instance().AndWhere("billno", WorkOrderID), true);
                    sys_faultReason reasonCode = new sys_faultReasonService().GetModel(ParamQuery.Instance().AndWhere("Brand", products.Brand)
                        .AndWhere("ServiceType", ServiceType).AndWhere("RepairType", "1803").AndWhere("ParentCode", "(ParentCode='' or ParentCode is  null)", Cp.SQL), true);
                    workorder.FailurePhenomenon = reasonCode.Code;
                    bool isMaintenanceSwitch = false;
                    result = new sms_WorkOrderFieldService().ServiceTypeChange(user, workorder.WorkOrderID, workorder.ServiceType, ServiceType, isMaintenanceSwitch, workorder);
                }
            }
            if (result)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
                return result;
            }
            else
            {
                // Reached when neither phase produced a change, including unmatched code pairs and
                // missing parameters.
                APIUtility.AjaxFail("0", "操作失败,请清除缓存后重新操作！", HttpStatusCode.NotAcceptable, context);
                return result;
            }

        }
        #endregion
        #region 生成密码
        /// <summary>
        /// Produces a code for one product line of an order and always answers success. When the
        /// order has no ConsumerID, the code is an empty string.
        /// </summary>
        public void GenerateCode(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["workorderid"];
            string workorderProductNo = context.Request["productno"];
            string infoID = context.Request["infoid"];
            string generateRandomCode = "";
            sms_WorkOrder workorder = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
            if (!string.IsNullOrEmpty(workorder.ConsumerID))
            {
                // Convert.ToInt32 throws when infoid is missing or not a number. A line that is
                // not found falls back to the order's line with TypeCode 727.
                var workorderProduct = new sms_WorkOrderInfoService().GetModel(ParamQuery.Instance().AndWhere("ID", Convert.ToInt32(infoID)), true);

                if (workorderProduct == null || string.IsNullOrEmpty(workorderProduct.RowId))
                {
                    workorderProduct = new sms_WorkOrderInfoService().GetModel(ParamQuery.Instance()
                        .AndWhere("TypeCode", "727")
                        .AndWhere("WorkOrderID", WorkOrderID), true);
                }


                sms_Consumer consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance().AndWhere("ConsumerID", workorder.ConsumerID), true);

                // Num decides the form of the code and MaxNum the length of a random code; a null
                // value counts as 0.
                int codeLength = workorderProduct.Num.GetValueOrDefault();
                int maxNum = workorderProduct.MaxNum.GetValueOrDefault();
                // Because && binds tighter than ||, this holds only for lengths 15 and 16. For
                // these the consumer's mobile number, with leading zeros trimmed, is padded on the
                // right with zeros: "0123" becomes "123" and then "123000000000000" for length 15.
                // A longer number is not cut short.
                if (codeLength == 15 || codeLength == 16 && codeLength != 0)
                {
                    consumer.Mobile = consumer.Mobile.TrimStart('0');
                    generateRandomCode = consumer.Mobile.PadRight(codeLength, '0');
                }
                else
                {
                    // Any other Num gives a random digit string of MaxNum digits, and MaxNum 0
                    // gives an empty code.
                    generateRandomCode = GenerateRandomCode(maxNum);
                }
            }
            APIUtility.AjaxSuccess(generateRandomCode, "操作成功！", context);
        }
        /// <summary>
        /// Builds a string of length decimal digits from a cryptographic random source. A length of
        /// 0 or less returns an empty string.
        /// </summary>
        public string GenerateRandomCode(int length)
        {
            StringBuilder sb = new StringBuilder();
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                // Each digit uses four fresh random bytes read as an unsigned integer. For a value
                // of 123456789, 123456789 % 10 appends 9.
                for (int i = 0; i < length; i++)
                {
                    rng.GetBytes(buffer);
                    sb.Append(BitConverter.ToUInt32(buffer, 0) % 10); // 生成0-9的随机数并添加到StringBuilder
                }
            }
            return sb.ToString();
        }
        #endregion
        #region 保存开票信息
        /// <summary>
        /// Records an invoice request for a work order, at most one per order, with IsOpened set to
        /// 0.
        /// </summary>
        public void SubmitInvoice(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string InvoiceType = context.Request["InvoiceType"];
            // The inner join yields the order ID only when an invoice row already exists for it,
            // so a non-empty value means a duplicate.
            string isworkorder = new sms_WorkOrderService().GetField<string>(ParamQuery.Instance().Select("A.WorkOrderID").From("sms_WorkOrder A inner join  sms_WorkOrderInvoice B on A.WorkOrderID=B.WorkOrderID ").AndWhere("A.WorkOrderID", WorkOrderID));
            if (!string.IsNullOrEmpty(isworkorder))
            {
                APIUtility.AjaxFail("0", "开票信息已存在！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // InvoiceType must exist as a Code under CodeType "LnvoiceType". A missing row is
            // replaced by an empty sys_code, whose null Code is rejected below.
            sys_code sys_code = new sys_codeService().GetModel(ParamQuery.Instance().AndWhere("CodeType", "LnvoiceType").AndWhere("Code", InvoiceType), true) ?? new sys_code();
            if (sys_code.Code == null)
            {
                APIUtility.AjaxFail("0", "发票类型异常！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            int result = new sms_WorkOrderInvoiceService().Insert(ParamInsert.Instance().Column("WorkOrderID", WorkOrderID)
                    .Column("InvoiceType", InvoiceType).Column("CreateDate", System.DateTime.Now).Column("IsOpened", 0));


            if (result > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "操作失败,请稍后重试！", HttpStatusCode.NotAcceptable, context);
            }
        }
        #endregion

        /// <summary>
        /// Pauses a work order. When the UseNetPort setting is "1", the form fields are forwarded
        /// to the configured remote handler and its reply is written back unchanged. Otherwise a
        /// pause application is created locally and logged.
        /// </summary>
        protected void PausedWorkOrder(SecureWorker user, HttpContext context)
        {
            //同步暂停工单状态
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // Only Reason and Remark are URL-encoded. WorkOrderID, token and api are passed as
                // received.
                var res = WebRequestHelper.PostData("WorkOrderID=" + context.Request["WorkOrderID"] + "&Reason=" + HttpUtility.UrlEncode(context.Request["Reason"]) + "&Remark=" + HttpUtility.UrlEncode(context.Request["Remark"])
                + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(res);
            }
            else
            {
                string reason = context.Request["Reason"];
                string Remark = context.Request["Remark"];

                string WorkOrderID = context.Request["WorkOrderID"];
                if (string.IsNullOrEmpty(WorkOrderID))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                sms_WorkOrderService servicee = new sms_WorkOrderService();
                sms_WorkOrder workorder = servicee.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);

                // Starts at -1 but is always replaced by CreateApply's return on the path that
                // reaches the checks below.
                int res = 

                -1;
                if (workorder.WorkOrderID == null)
                {
                    APIUtility.AjaxFail("0", "工单信息异常", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                // Only orders in status 613 or 731 may be paused, and every other status is
                // rejected here.
                if (workorder.Status != "613" && workorder.Status != "731")
                {
                    APIUtility.AjaxFail("0", "工单非可挂起状态", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                if (workorder.Status == "788" || workorder.Status == "789")
                {
                    APIUtility.AjaxFail("0", "该工单是退回状态，无法退回", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                else
                {
                    // The remark is saved with a "备注:" prefix. A return of -1 is reported below as
                    // the order already being paused.
                    res = new sms_PendingApplyService().CreateApply(WorkOrderID, user.WorkerCode, reason, "备注:" + Remark);
                }
                if (res > 0)
                {
                    // The reason code's Text is looked up by Code alone, without a CodeType
                    // filter.
                    var reasonName = new sys_codeService().GetField<string>(ParamQuery.Instance().Select("Text").AndWhere("Code", reason));
                    // A non-empty remark gains a leading colon, so remark "abc" with reason text
                    // "X" is logged as "师傅挂起工单::abc,挂起原因:X". An empty remark leaves
                    // "师傅挂起工单:,挂起原因:X".
                    Remark = !string.IsNullOrEmpty(Remark) ? ":" + Remark : "";
                    Remark = "师傅挂起工单:" + Remark + ",挂起原因:" + reasonName;
                    // The log entry is written with status 614 and the order's ServicePoint, only
                    // after the application was created.
                    servicee.InsertWorkOrderLog(WorkOrderID, Remark, "614", user.WorkerCode, workorder.ServicePoint, "");
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
                }
                else if(res == -1)
                {
                    APIUtility.AjaxFail("-1", "该工单已经挂起!", HttpStatusCode.NotAcceptable, context);
                }
                else
                {
                    APIUtility.AjaxFail("-1", "接单失败,稍后再试", HttpStatusCode.NotAcceptable, context);
                }
                
            }
        }
    }
}
