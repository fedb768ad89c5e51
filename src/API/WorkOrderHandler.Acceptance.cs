/*
 * Handles three worker actions on a work order: booking a visit, confirming the order and grabbing
 * it. ReceiveWorkOrder either relays the request to another server or handles it locally. Local
 * handling reads WorkOrderID from the request, loads the worker by WorkerCode and the order from
 * view_WorkOrder, and rejects bad states early. It then writes through sms_WorkOrderService and
 * answers with APIUtility.AjaxSuccess or AjaxFail. Each rejection returns right after writing its
 * failure reply, so at most one reply is written on those paths.
 */
using System;
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Core;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        #region 工单管理
        /// <summary>
        /// 工单预约
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void ReceiveWorkOrder(SecureWorker user, HttpContext context)
        {
            // When the UseNetPort setting is "1", nothing is checked or written here; the request
            // fields go to the InternatAddress host's handler and its reply text is written back
            // unchanged.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                String Appoint = context.Request["AppointDate"].ToString();
                String Slot = context.Request["TimeSlot"];
                String WorkOrderId = context.Request["WorkOrderID"];
                String remark = context.Request["Remark"];
                // Of the forwarded values, only Remark is URL-encoded, and token and api are
                // copied straight from the incoming request.
                string result = Bralera.Utils.WebRequestHelper.PostData("AppointDate=" + Appoint
                    + "&TimeSlot=" + Slot + "&WorkOrderID=" + WorkOrderId + "&Remark=" + HttpUtility.UrlEncode(remark)
                    + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(result);
            }
            else
            {
                String remark = context.Request["Remark"];
                String WorkOrderId = context.Request["WorkOrderID"];
                String Appoint = context.Request["AppointDate"].ToString();
                String Slot = context.Request["TimeSlot"];
                // Stays -1 unless an update runs; the final branch counts only a value above zero
                // as success.
                int result = -1;
                // The empty-ID check comes before any database lookups.
                if (string.IsNullOrEmpty(WorkOrderId))
                {
                    APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                Bralera.Models.sms_workerService workerdb = new sms_workerService();
                sms_worker workerM = workerdb.GetModel(ParamQuery.Instance().AndWhere(sms_worker._.WorkerCode, user.WorkerCode), useCache: true);
                Bralera.Models.view_WorkOrderService sms_WorkOrderdb = new view_WorkOrderService();
                // A missing view row becomes an empty model, so the status checks below can read
                // it; its null WorkOrderID is then caught as a lookup failure further down.
                Bralera.Models.view_WorkOrder workOrderM = sms_WorkOrderdb.GetModel(ParamQuery.Instance().AndWhere(view_WorkOrder._.WorkOrderID, WorkOrderId), useCache: true) ?? new Bralera.Models.view_WorkOrder();
                Bralera.Models.sms_WorkOrderService db = new sms_WorkOrderService();
                // Any of these four status codes blocks booking, and the reply says the order is
                // already finished.
                if (workOrderM.Status == "617"
                    || (workOrderM.Status == "786")
                    || (workOrderM.Status == "790")
                    || workOrderM.Status == "616")
                {
                    APIUtility.AjaxFail("0", "工单已完工，请勿重新预约", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                };

                // A worker who never confirmed is confirmed as part of booking: status is set to
                // 已确认 with the current time as yyyy-MM-dd HH:mm. That update's result is later
                // overwritten by UpdateWorkOrderMicro.
                if (!workOrderM.WorkerConfirmTime.HasValue)
                {
                    result = db.UpdateWorkOrderConfirmTime(WorkOrderId, "工单确认时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.已确认), user.WorkerCode, workerM.OrganizeName, DateTime.Now.ToString("yyyy-MM-dd HH:mm"), workOrderM.RepairType);
                }
                // This check runs after the possible confirmation update above, so that update can
                // be attempted for an ID the view did not return.
                if (workOrderM.WorkOrderID == null)
                {
                    APIUtility.AjaxFail("0", "工单信息异常", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                SiteSettings Setting = SettingsManager.GetMasterSettings(false);

                //登陆者是否为站长
                String isStation = workerdb.GetField<String>(ParamQuery.Instance().Select("count(*)").AndWhere("workercode", user.WorkerCode).AndWhere("", "(IsStationLeader=1 or IsStationLeaderTwo=1)", Cp.SQL));
                //判断主工单还是返修工单
                var WorkOrderBack = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("*").AndWhere("", "ServicePoint like '04010203%'", Cp.SQL).AndWhere(sms_WorkOrder._.WorkOrderID, WorkOrderId), useCache: true);

                //是否拒绝
                bool isReject = false;
                // WorkOrderBack is non-null only when this order's ServicePoint starts with the
                // given prefix, and IsReject is read from that dynamic row.
                if (WorkOrderBack != null && WorkOrderBack.IsReject != null)
                {
                    isReject = WorkOrderBack.IsReject;
                }

                //如果是虚拟小号
                if ((Setting.VirtualMobile != null && Setting.VirtualMobile == "true") && WorkOrderBack != null && !isReject)
                {
                    // With VirtualMobile set to "true", a matching ServicePoint and no rejection,
                    // the worker must have dialed one of the customer's three numbers. If
                    // GetDetailIsDial returns false, the booking is refused with a message about a
                    // call missing or under ten seconds.
                    string CallNumber = workOrderM.Mobile;
                    string HomeNumb1 = workOrderM.Tel;
                    string HomeNumb2 = workOrderM.Phone;
                    bool detail = new sms_VirtualMobileBindService().GetDetailIsDial(user.WorkerCode, CallNumber, HomeNumb1, HomeNumb2, WorkOrderId, "0");
                    if(!detail){
                        APIUtility.AjaxFail("0", "你未拨打电话或通话时长小于10秒，不能进行当前操作", System.Net.HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                }

                // Loads a narrowed set of order columns for PostAppointByFactory. These include
                // WorkerAppointDate, which chooses the branch below.
                var orderModel = db.GetModel(ParamQuery.Instance().Select(sms_WorkOrder._.ServiceType, sms_WorkOrder._.WorkerID, sms_WorkOrder._.FactoryWO, sms_WorkOrder._.WorkerAppointDate,
                    sms_WorkOrder._.WorkOrderID, sms_WorkOrder._.FactoryOrderType).AndWhere(sms_WorkOrder._.WorkOrderID, WorkOrderId), useCache: true);
                // The slot end time goes into the appointment string. For example, Slot
                // "14:00-16:00" gives times[1] "16:00", so the value becomes Appoint + " 16:00". A
                // slot without '-' falls back to "00:00:00".
                var times = Slot.Split('-');
                // An empty WorkerAppointDate marks a first booking; otherwise the extra argument 2
                // is passed, so a rebooking is reported differently.
                if (string.IsNullOrEmpty(orderModel.WorkerAppointDate))
                {
                    db.PostAppointByFactory(orderModel, Appoint + " " + (times.Length > 1 ? times[1] : "00:00:00"), remark);
                }
                else
                {
                    db.PostAppointByFactory(orderModel, Appoint + " " + (times.Length > 1 ? times[1] : "00:00:00"), remark, 2);    
                }
                // Sets the status to 上门预约 and logs "<WorkerName>师傅预约:<Appoint>
                // 时段为:<Slot>;<remark>". Only this return value decides the reply; the outcome of
                // PostAppointByFactory is not checked.
                result = db.UpdateWorkOrderMicro(WorkOrderId, remark, workerM.WorkerName + "师傅预约:" + Appoint.ToString() + " 时段为:" + Slot + ";" + remark, Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.上门预约), user.WorkerCode, workerM.OrganizeName, Appoint, Slot);


                if (result > 0)
                {
                    // Only when CurrentSite equals this specific value is status "613" synced as
                    // well; the sync result is ignored.
                    if (!string.IsNullOrEmpty(Setting.CurrentSite) && Setting.CurrentSite == "DorsaTec")
                    {
                        var sync = new sms_WorkOrderService().SyncWorkOrderStauts(WorkOrderId, "613");
                    }
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
                }
                else
                    APIUtility.AjaxFail("-1", "预约失败,稍后再试", System.Net.HttpStatusCode.NotAcceptable, context);
            }
        }


        /// <summary>
        /// 确认工单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void ConfirmWorkOrder(SecureWorker user, HttpContext context)
        {
            // Confirmation follows a fixed order: an ID check, a lookup in the view, a fresh
            // sms_WorkOrder row, three state gates, then the confirm-time update.
            String WorkOrderId = context.Request["WorkOrderID"];

            if (string.IsNullOrEmpty(WorkOrderId))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            Bralera.Models.sms_workerService workerdb = new sms_workerService();
            sms_worker workerM = workerdb.GetModel(ParamQuery.Instance().AndWhere(sms_worker._.WorkerCode, user.WorkerCode), useCache: true);
            Bralera.Models.view_WorkOrderService sms_WorkOrderdb = new view_WorkOrderService();
            Bralera.Models.view_WorkOrder workOrderM = sms_WorkOrderdb.GetModel(ParamQuery.Instance().AndWhere(view_WorkOrder._.WorkOrderID, WorkOrderId), useCache: true) ?? new Bralera.Models.view_WorkOrder();
            int result = -1;
            Bralera.Models.sms_WorkOrderService db = new sms_WorkOrderService();
            // The view lookup falls back to an empty model, so a null WorkOrderID here means the
            // order was not found.
            if (workOrderM.WorkOrderID == null)
            {
                APIUtility.AjaxFail("0", "工单信息异常", System.Net.HttpStatusCode.NotAcceptable, context);

                return;
            }
            // The status and distribution checks below read this table row, while the
            // already-confirmed check reads the view model.
            Bralera.Models.sms_WorkOrder workerOrderM = db.GetModel(ParamQuery.Instance().AndWhere(sms_WorkOrder._.WorkOrderID, WorkOrderId), useCache: true);

            // An order counts as already confirmed only when it has both a WorkerID and a
            // WorkerConfirmTime; one of them alone does not block.
            if (!String.IsNullOrEmpty(workOrderM.WorkerID) && workOrderM.WorkerConfirmTime.HasValue)
            {
                APIUtility.AjaxFail("0", "工单已确认接单", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Only orders whose status is still 已确认 or 上门预约 can be confirmed; any other status is
            // treated as cancelled or changed.
            if (workerOrderM.Status != Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.已确认)
                && workerOrderM.Status != Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.上门预约)
                )
            {
                APIUtility.AjaxFail("0", "工单被取消或工单状态已变更，请联系派单人员进行核实！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            // The pair DistributionType 0 with DistributionStatus 1 blocks confirmation until
            // dispatch staff act.
            if (workerOrderM.DistributionType == 0 && workerOrderM.DistributionStatus == 1)
            {
                APIUtility.AjaxFail("0", "暂无法接单，请联系派单人员进行确认！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            DateTime DateTime = System.DateTime.Now;
            // Unlike booking, the time here uses DateTime.ToString() with the current culture's
            // format in both the log text and the stored value.
            result = db.UpdateWorkOrderConfirmTime(WorkOrderId, "工单确认时间:" + DateTime.ToString(), Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.已确认), user.WorkerCode, workerM.OrganizeName, DateTime.ToString(), workerOrderM.RepairType);

            if (result > 0)
            {
                // When a prepared worker was set, the confirming worker becomes WorkerID and
                // PrepareWorkerID is cleared. The reply is success whatever this second update
                // returns.
                if (!string.IsNullOrEmpty(workerOrderM.PrepareWorkerID))
                    result = db.Update(ParamUpdate.Instance().Column(sms_WorkOrder._.WorkerID, user.WorkerCode).Column("PrepareWorkerID", null).AndWhere(sms_WorkOrder._.WorkOrderID, WorkOrderId));

                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }

            else
                APIUtility.AjaxFail("-1", "确认失败,稍后再试", System.Net.HttpStatusCode.NotAcceptable, context);

        }


        /// <summary>
        /// 抢单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void RobWorkOrder(SecureWorker user, HttpContext context)
        {
            // Grabbing repeats ConfirmWorkOrder's checks but skips the distribution gate and the
            // PrepareWorkerID handover. It writes through RobWorkOrderConfirmTime instead.
            String WorkOrderId = context.Request["WorkOrderID"];

            if (string.IsNullOrEmpty(WorkOrderId))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            Bralera.Models.sms_workerService workerdb = new sms_workerService();
            sms_worker workerM = workerdb.GetModel(ParamQuery.Instance().AndWhere(sms_worker._.WorkerCode, user.WorkerCode), useCache: true);
            Bralera.Models.view_WorkOrderService sms_WorkOrderdb = new view_WorkOrderService();
            Bralera.Models.view_WorkOrder workOrderM = sms_WorkOrderdb.GetModel(ParamQuery.Instance().AndWhere(view_WorkOrder._.WorkOrderID, WorkOrderId), useCache: true) ?? new Bralera.Models.view_WorkOrder();
            int result = -1;
            Bralera.Models.sms_WorkOrderService db = new sms_WorkOrderService();
            // Same not-found test as confirmation: the empty fallback model carries a null
            // WorkOrderID.
            if (workOrderM.WorkOrderID == null)
            {
                APIUtility.AjaxFail("0", "工单信息异常", System.Net.HttpStatusCode.NotAcceptable, context);

                return;
            }
            Bralera.Models.sms_WorkOrder workerOrderM = db.GetModel(ParamQuery.Instance().AndWhere(sms_WorkOrder._.WorkOrderID, WorkOrderId), useCache: true);

            // An order that already has a WorkerID and a confirm time is reported as taken by
            // someone else.
            if (!String.IsNullOrEmpty(workOrderM.WorkerID) && workOrderM.WorkerConfirmTime.HasValue)
            {
                APIUtility.AjaxFail("0", "工单已被接单", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // As in confirmation, only 已确认 or 上门预约 orders can be grabbed.
            if (workerOrderM.Status != Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.已确认)
                && workerOrderM.Status != Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.上门预约)
                )
            {
                APIUtility.AjaxFail("0", "工单被取消或工单状态已变更，请联系派单人员进行核实！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            DateTime DateTime = System.DateTime.Now;
            // The log text starts with 师傅接单成功 and the current time, and the status is set to 已确认.
            // A result above zero is the only success signal.
            result = db.RobWorkOrderConfirmTime(WorkOrderId, "师傅接单成功:" + DateTime.ToString(), Convert.ToString((int)SystemEnum.SMS_WorkOrderStatus.已确认), user.WorkerCode, workerM.OrganizeName, DateTime.ToString(), workerOrderM.RepairType);

            if (result > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }

            else
                APIUtility.AjaxFail("-1", "确认失败,稍后再试", System.Net.HttpStatusCode.NotAcceptable, context);

        }
        #endregion
    }
}
