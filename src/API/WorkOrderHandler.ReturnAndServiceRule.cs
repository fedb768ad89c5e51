/*
 * Handles worker requests on a work order: asking to return it, reading its service rules,
 * checking or changing a product serial number, submitting service details, and checking whether
 * the worker's stock covers the materials. Each handler reads form fields from the HttpContext
 * request and validates them first. It then calls a data service and ends with either
 * APIUtility.AjaxSuccess or APIUtility.AjaxFail. ReturnWorkOrder and SubWorkInfoMsgTest first read
 * the UseNetPort setting. When it is "1", they post the request on to the InternatAddress host and
 * write that host's reply back unchanged. Several handlers write the raw request into
 * app_error_log before processing it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Core.Core;
using Bralera.Models;
using Bralera.Utils;
namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        protected void ReturnWorkOrder(SecureWorker user, HttpContext context)
        {
            // With UseNetPort set to "1", nothing is checked locally. The form fields and the
            // token/api pair go to the remote handler, and its JSON is written straight to the
            // response.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                string strJson = WebRequestHelper.PostData("WorkOrderID=" + context.Request["WorkOrderID"] + "&Reason=" + context.Request["Reason"] + "&Remark=" + HttpUtility.UrlEncode(context.Request["Remark"]) + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(strJson);
            }
            else
            {
                string reason = context.Request["Reason"];
                string remark = context.Request["Remark"];

                string id = context.Request["WorkOrderID"];
                if (string.IsNullOrEmpty(id))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                    return;
                }

                sms_WorkOrderService service = new sms_WorkOrderService();
                // Falling back to an empty model lets the single WorkOrderID null check below
                // catch an order that is not found.
                sms_WorkOrder model = service.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", id)) ?? new sms_WorkOrder();
                // -1 is reused below as the CreateBack result meaning the order was already
                // returned.
                int code = -1;
                if (model.WorkOrderID == null)
                {
                    APIUtility.AjaxFail("0", "工单信息异常", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                // Cancelled orders are rejected before finished or audited ones, so each case gets
                // its own message.
                if (model.Status == thirdyclstatus.已转销单.ToString() || model.Status == thirdyclstatus.客户取消.ToString())
                {
                    APIUtility.AjaxFail("0", "该工单是取消状态，无法退回", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                if (model.Status == thirdyclstatus.已完工.ToString() || model.Status == thirdyclstatus.已关单.ToString() || model.Status == thirdyclstatus.质控审核.ToString() || model.Status == thirdyclstatus.财务审核.ToString())
                {
                    APIUtility.AjaxFail("0", "该工单状态为已完工或已关单或质控审核或财务审核，暂无法退回", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                // Casting to dynamic makes the string comparison bind at runtime. The return is
                // allowed only when the caller is the assigned worker or the dispatch worker.
                if (!((dynamic)model.WorkerID == user.WorkerCode || (dynamic)model.DispatchWorkerID == user.WorkerCode))
                {
                    APIUtility.AjaxFail("0", "该工单已经分配给其他师傅，无法进行退回", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                var masterSettings = SettingsManager.GetMasterSettings();
                var isStationLeader = new sms_workerService().GetField<string>(ParamQuery.Instance().Select("count(*)").AndWhere("workercode", user.WorkerCode).AndWhere("", "(IsStationLeader=1 or IsStationLeaderTwo=1)", Cp.SQL));

                // ret is non-null only when this order's ServicePoint matches the prefix pattern,
                // so the "true" virtual-number check below is limited to those orders.
                var ret = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("*").AndWhere("", $"ServicePoint like '04010203%'", Cp.SQL).AndWhere("workorderid", id), true);
                // The "true" and "aliVirtualMobile" settings cannot both match, so at most one of
                // the two virtual-number blocks runs.
                if (((dynamic)masterSettings).VirtualMobile != null && ((dynamic)masterSettings).VirtualMobile == "true" && ret != null)
                {
                    if (!string.IsNullOrEmpty(ret.WorkerID))
                    {
                        var baseWorkOrder = new view_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", id));
                        var tel = baseWorkOrder.Mobile;
                        var tel2 = baseWorkOrder.Tel;
                        var tel3 = baseWorkOrder.Phone;
                        // Looks for a logged call from this worker to any of the order's three
                        // numbers. As the failure message states, a missing call or one shorter
                        // than 10 seconds blocks the return.
                        var IsDial = new sms_VirtualMobileBindService().GetDetailIsDial(user.WorkerCode,baseWorkOrder.Mobile, baseWorkOrder.Tel, baseWorkOrder.Phone, id,"1");
                     
                        if (!IsDial)
                        {
                            APIUtility.AjaxFail("0", "你未拨打电话或通话时长小于10秒，不能进行当前操作", HttpStatusCode.NotAcceptable, context);
                            return;
                        }
                        // The binding is released only after the dial check passes; a failed check
                        // returns before this line.
                        new sms_VirtualMobileBindService().GetVirtualMobileUnBind(id);
                    }
                }
                if (((dynamic)masterSettings).VirtualMobile != null && ((dynamic)masterSettings).VirtualMobile == "aliVirtualMobile")
                {

                    var baseWorkOrder = new view_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", id));
                    var tel = baseWorkOrder.Mobile;
                    var tel2 = baseWorkOrder.Tel;
                    var tel3 = baseWorkOrder.Phone;

                    // Picks the active binding for this order whose tel_a is the order's assigned
                    // worker and whose bind_id is non-empty. A null result skips the unbind.
                    sms_VirtualMobileBind sms_VirtualMobileBind = new sms_VirtualMobileBindService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", model.WorkOrderID).
 AndWhere("isbind", "1").AndWhere("tel_a", baseWorkOrder.WorkerID).AndWhere("bind_id", "(bind_id!='' and bind_id is not null)", Cp.SQL));
                    if (sms_VirtualMobileBind != null && !string.IsNullOrEmpty(sms_VirtualMobileBind.bind_id))
                    {
                        AlibabaCloud.SDK.Dyplsapi20170525.Client client = VirtualMobile.VirtualMobile.CreateClient(((dynamic)masterSettings).VirtualMobileKeyId, ((dynamic)masterSettings).VirtualMobileKeySecret);
                        var bindSubscriptionResponse = VirtualMobile.VirtualMobile.UnbindSubscription(client, sms_VirtualMobileBind.bind_id, sms_VirtualMobileBind.tel_x);
                        bool isBind = true;
                        // isbind stays true unless the provider answers "OK". The row then records
                        // the outcome, the provider message and the previous msg.
                        if (bindSubscriptionResponse.Body.Code == "OK")
                        {
                            isBind = false;
                        }
                        new sms_VirtualMobileBindService().Update(ParamUpdate.Instance().Column("isbind", isBind).Column("code", bindSubscriptionResponse.Body.Code).Column("msg", "解绑：" + (isBind ? "失败" : "成功") + bindSubscriptionResponse.Body.Message + "," + sms_VirtualMobileBind.msg).AndWhere("bind_id", sms_VirtualMobileBind.bind_id));

                    }
                }

                // CreateBack runs after any unbinding above, so a binding already released stays
                // released even if this call fails. A positive result means the return was
                // recorded and -1 means it already exists. Any other value is reported as a
                // generic failure.
                code = new sms_PendingApplyService().CreateBack(id, user.WorkerCode, reason, "备注:" + remark);
                if (code > 0)
                {
                    // Recalculates work time for the order, using the backing-service status
                    // constant as the new state.
                    new sms_WorkOrderWorkTimeService().CalWorkTime(null, id, model, CommonString.BACKING_SERVICE_STATUS);
                    //添加日志
                    string reasonname = new sys_codeService().GetField<string>(ParamQuery.Instance().Select("Text").AndWhere("Code", reason));
                    // The log text keeps a colon both from the literal and from this prefix. For
                    // example, remark "x" gives "Name(Code)申请退回工单::x,退回原因:Text", while an empty
                    // remark gives "…申请退回工单:,退回原因:Text".
                    remark = !string.IsNullOrEmpty(remark) ? ":" + remark : "";
                    remark = user.WorkerName + "(" + user.WorkerCode + ")申请退回工单:" + remark + ",退回原因:" + reasonname;

                    service.InsertWorkOrderLog(id, remark, thirdyclstatus.已申请退回.ToString(), user.WorkerCode, model.ServicePoint, "");
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
                }
                else if (code == -1)
                {
                    APIUtility.AjaxFail("-1", "该工单已经退回!", HttpStatusCode.NotAcceptable, context);
                }
                else
                {
                    APIUtility.AjaxFail("-1", "接单失败,稍后再试", HttpStatusCode.NotAcceptable, context);
                }
            }
        }

        /// <summary>
        /// 根据产品类型和产品分类获取服务规则
        /// </summary>
        public void GetServiceRule(SecureWorker user, HttpContext context)
        {
            // Rejects an empty WorkOrderID before the lookup.
            string WorkOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("-1", "工单编码出错", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var result = new sms_WorkOrderInfoService().GetWorkOrderInfo(WorkOrderID);
            // The order info is serialized with every value as a string and travels in
            // AjaxSuccess's first argument, where the other handlers pass "0".
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
        }

        /// <summary>
        /// 校验产品的序列号是否正确
        /// </summary>
        public void CheckSerialNum(SecureWorker user, HttpContext context)
        {
            string MaterialCode = context.Request["MaterialCode"];
            string SerialNum = context.Request["SerialNum"];
            bool isCheck = false;
            // If either field is missing, the service is never called and the reply is the same
            // "serial not found" failure.
            if (!string.IsNullOrEmpty(MaterialCode) && !string.IsNullOrEmpty(SerialNum))
            {
                isCheck = new sms_WorkOrderMaterialsService().checkSerialNum(MaterialCode, SerialNum, user.WorkerCode);
            }
            if (isCheck)
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            else
                APIUtility.AjaxFail("-1", "序列号不存在", HttpStatusCode.ExpectationFailed, context);
        }
        /// <summary>
        /// 更改产品的序列号
        /// </summary>
        public void UpdateSerialNum(SecureWorker user, HttpContext context)
        {
            string SerialNum = context.Request["SerialNum"];
            string MaterialCode = context.Request["MaterialCode"];
            string orderNo = context.Request["orderNo"];
            // All three fields are required; a single missing one fails without touching the data.
            if (string.IsNullOrEmpty(SerialNum) || string.IsNullOrEmpty(MaterialCode) || string.IsNullOrEmpty(orderNo))
            {
                APIUtility.AjaxFail("-1", "参数错误", HttpStatusCode.ExpectationFailed, context);
                return;
            }
            bool isSuccess = new sms_WorkOrderMaterialsService().updateSerialNum(MaterialCode, SerialNum, orderNo, user.WorkerCode);
            if (isSuccess)
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            else
                APIUtility.AjaxFail("-1", "操作失败", HttpStatusCode.ExpectationFailed, context);

        }
        /// <summary>
        /// 小程序里面的D100服务提交跟安装类似
        /// </summary>
        public void SubWorkInfoMsg(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string Remark = context.Request["Remark"];
            string msg = context.Request["msg"];
            // Defaults to an empty string when the field is absent, unlike SubWorkInfoMsgTest,
            // which passes it on as it arrives.
            string getrealfee = context.Request["getrealfee"]??""; //是否获取物料的实际单价
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The raw request is stored before parsing, with the order id in both targetpage and
            // errorlevel. This keeps a record even when msg fails to parse.
            int result1 = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", WorkOrderID).Column("errortime", DateTime.Now).
 Column("errorlevel", WorkOrderID).Column("stacktrace", Remark).Column("errormessage", msg));
            // Parsed without a target type, so the service receives a generic JSON token tree.
            object msgobj = JsonConvert.DeserializeObject(msg);
            // The service reports problems as text; an empty string means the submission
            // succeeded.
            string result = new sms_WorkOrderInfoService().SubWorkInfoMsgMicro(WorkOrderID, user.WorkerCode, msgobj, Remark, getrealfee,0);
            if (!string.IsNullOrEmpty(result))
            {
                // A reply about the three-guarantee period is sent with status 300 instead of 406,
                // so the client can tell it apart from other errors.
                if (result.Contains("该工单处在三包期内"))
                {
                    APIUtility.AjaxFail("-1", result, HttpStatusCode.MultipleChoices, context);
                }
                else
                {
                    APIUtility.AjaxFail("-1", result, HttpStatusCode.NotAcceptable, context);
                }
                return;
            }
            APIUtility.AjaxSuccess("0", "操作成功！", context);

        }
        /// <summary>
        /// 小程序里面的D100服务提交跟安装类似
        /// </summary>
        public void SubWorkInfoMsgTest(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string Remark = context.Request["Remark"];
            string msg = context.Request["msg"];
            string getrealfee = context.Request["getrealfee"];//是否获取物料的实际单价
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Unlike ReturnWorkOrder, this forward URL-encodes every field it takes from the
            // request except token and api.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                string strJson = WebRequestHelper.PostData("WorkOrderID=" + HttpUtility.UrlEncode(WorkOrderID) + "&Remark=" + HttpUtility.UrlEncode(Remark) + "&msg=" + HttpUtility.UrlEncode(msg) + "&getrealfee=" + HttpUtility.UrlEncode(getrealfee) + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(strJson);
            }
            else
            {
                // Logged under targetpage "order", with Remark in errorlevel, before the message
                // is parsed.
                int result1 = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "order").Column("errortime", DateTime.Now).
  Column("errorlevel", Remark).Column("errormessage", msg));
                object msgobj = JsonConvert.DeserializeObject(msg);
                // Same contract as in SubWorkInfoMsg: an empty result means success. Here every
                // error returns 406, with no special case for the guarantee period.
                string result = new sms_WorkOrderInfoService().SubWorkInfoMsgMicroTest(WorkOrderID, user.WorkerCode, msgobj, Remark,getrealfee);
                if (!string.IsNullOrEmpty(result))
                {
                    APIUtility.AjaxFail("-1", result, HttpStatusCode.NotAcceptable, context);
                }
                else
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
            }

        }
        /// <summary>
        /// PC端D100-服务规则按钮验证物料数量在师傅库存够不够
        /// </summary>
        public void CheckMaterialStock(SecureWorker user, HttpContext context)
        {
            try
            {
                string orderlist = context.Request["orderlist"];
                // orderlist is a JSON array of orders, each carrying a list of materials.
                var orders = JsonHelper.ToObject<List<OrderListVM>>(orderlist);
                // The first material without a SalePrice stops the whole check. Its FactoryCode is
                // named, or its MaterialCode when FactoryCode is empty.
                foreach (var item in orders)
                {
                    foreach (var it in item.list)
                    {
                        if (!it.SalePrice.HasValue)
                        {
                            APIUtility.AjaxFail("-1", (string.IsNullOrEmpty(it.FactoryCode) ? it.MaterialCode : it.FactoryCode) + "的售价为空，请先前往设置价格数据！", HttpStatusCode.NotAcceptable, context);
                            return;
                        }
                    }
                }
                // The request is logged only after every material has passed the price check.
                int result1 = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "CheckMaterialStock").Column("errortime", DateTime.Now).
                                               Column("errorlevel", "").Column("errormessage", orderlist));
                var result = new sms_WorkOrderInfoService().CheckWorkerMaterialStock(user.WorkerCode, orders);
                APIUtility.AjaxSuccess(JsonHelper.ToJson(result), "操作成功！", context);
            }
            catch (Exception ex)
            {
                // Any exception from parsing, logging or the stock check is returned as a failure
                // carrying its message.
                APIUtility.AjaxFail("-1", ex.Message, HttpStatusCode.NotAcceptable, context);
            }
        }

    }
}
