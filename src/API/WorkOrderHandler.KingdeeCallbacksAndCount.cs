/*
 * Handles three HTTP requests: deleting or rejecting orders, writing a device serial code, and
 * counting a worker's undispatched work orders. The first two read a JSON payload from the "data"
 * request field, check it, call a service, and answer through APIUtility.OLAjaxReturnInfo, turning
 * any exception into an error reply. The count handler either forwards the request to another host
 * or runs count queries and returns them as a key-to-count dictionary.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        #region 删除单
        /// <summary>
        /// Success needs a non-empty OrderType, at least one Id, and an OperateType of exactly
        /// "Rejset" or "Delete". The comparison is ordinal and case-sensitive, so "delete" is
        /// rejected.
        /// </summary>
        protected void DeleteOrder(HttpContext context)
        {
            try
            {
                sms_SalesOutKingdeeService apiService = new sms_SalesOutKingdeeService();
                // If "data" is absent, ToString throws here and the catch block sends the
                // exception text back as the reply.
                dynamic data = context.Request["data"].ToString();
                sms_DeleteOrderKingdee model = JsonConvert.DeserializeObject<sms_DeleteOrderKingdee>(data);
                if (string.IsNullOrEmpty(model.OrderType))
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【OrderType】【单据类型】不能为空", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // A null Ids list, or a payload of "null" that leaves model null, throws a
                // NullReferenceException that ends in the catch below.
                if (model.Ids.Count <= 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "更新单据ID明细不能为空", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (model.OperateType != "Rejset" && model.OperateType != "Delete")
                {
                    APIUtility.OLAjaxReturnInfo("", "操作类型错误", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // The service's return is read as a row count; zero or less is reported as a
                // failed update.
                var rst = apiService.DeleteOrder(model);
                if (rst > 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "succeed", 0, context, "DeleteOrder");
                }
                else
                {
                    APIUtility.OLAjaxReturnInfo("", "更新单据失败", HttpStatusCode.NotImplemented, context, "0");
                }
            }
            catch (Exception e)
            {
                // Every failure in this method is caught here, malformed JSON included, and the
                // full exception text goes back with status NotImplemented.
                APIUtility.OLAjaxReturnInfo("", e.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }

        #endregion
        #region 设置输入机身码
        /// <summary>
        /// Finds the product row by FEntryID, needs that row to have a TypeCode 727 info entry, and
        /// checks the code's length against the Num of its TypeCode 1096 entry. It then writes the
        /// code to both the product row and the 727 entry.
        /// </summary>
        protected void SetProductCode(HttpContext context)
        {
            try
            {
                sms_WorkOrderInfoService sms_WorkOrderInfoService = new sms_WorkOrderInfoService();
                sms_WorkOrderProductsService sms_WorkOrderProductsService = new sms_WorkOrderProductsService();
                dynamic data = context.Request["data"].ToString();
                SetProductCode model = JsonConvert.DeserializeObject<SetProductCode>(data);
                // The ?? fallback stops the lookup from returning null, so a missing row shows up
                // as an empty RowId instead.
                var Products = sms_WorkOrderProductsService.GetModel(ParamQuery.Instance().Select("RowId,BillNo").AndWhere("FEntryID", model.FEntryID)) ?? new sms_WorkOrderProducts();
                // An empty RowId means the entry is unknown.
                if (string.IsNullOrEmpty(Products.RowId))
                {
                    APIUtility.OLAjaxReturnInfo("", "无法找到FEntryID对应的设备信息", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // A missing 727 entry becomes a new object whose ID stays 0, which this check
                // rejects.
                var Info = sms_WorkOrderInfoService.GetModel(ParamQuery.Instance().Select("ID").AndWhere("RowId",Products.RowId).AndWhere("TypeCode", "727")) ?? new sms_WorkOrderInfo();
                if (Info.ID == 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "该设备不存在机身码填选项", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }



                // If there is no 1096 entry, Num keeps the default of a new object, so the check
                // below compares against that default.
                var Info2 = sms_WorkOrderInfoService.GetModel(ParamQuery.Instance().Select("Num").AndWhere("RowId", Products.RowId).AndWhere("TypeCode", "1096")) ?? new sms_WorkOrderInfo();
                // For example, with Num 15 a 14-character code is rejected and the reply names 15
                // as the length needed. A null code throws and is caught.
                if (!(Info2.Num == model.F_calbevo_IMEI.Length))
                {
                    APIUtility.OLAjaxReturnInfo("", string.Concat("机身码格式不符合规范，长度必须为", Info2.Num, "位"), HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // This update's row count is ignored; only the update of the 727 entry below
                // decides success.
                sms_WorkOrderProductsService.Update(ParamUpdate.Instance().Column("SerialNum", model.F_calbevo_IMEI).AndWhere("FEntryID", model.FEntryID));
                int rst = sms_WorkOrderInfoService.Update(ParamUpdate.Instance().Column("SerialNum", model.F_calbevo_IMEI).AndWhere("ID", Info.ID));
                if (rst > 0)
                {
                    // The info entry's ID is returned as the data, and the log line written after
                    // the reply holds the raw JSON payload.
                    APIUtility.OLAjaxReturnInfo(Info.ID + "", "succeed", 0, context, "CreateSalesOutOrder");
                    new sms_WorkOrderService().InsertWorkOrderLog(Products.BillNo, "金蝶同步设备机身码（" + data + "）", "", "", "", "");
                }
                else
                {
                    APIUtility.OLAjaxReturnInfo("", "更新机身码失败", HttpStatusCode.NotImplemented, context, "0");
                }

            }
            catch (Exception e)
            {
                APIUtility.OLAjaxReturnInfo("", e.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }
        #endregion

        #region 工单统计
        /// <summary>
        /// Builds counts only for station leaders; other workers get an empty dictionary, which is
        /// sent as a successful reply.
        /// </summary>
        protected void GetDistributeWorkCount(Bralera.Models.SecureWorker user, HttpContext context)
        {
            // When the "UseNetPort" setting is "1", the caller's token and api values go to the
            // MicroAPI handler at the "InternatAddress" setting. Its response is written back
            // unchanged and the user argument is not used.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                string responseData = Bralera.Utils.WebRequestHelper.GetData("token=" + context.Request["token"] + "&api=" + context.Request["api"], GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(responseData);
                return;
            }
            else
            {
                var workerID = user.WorkerCode;
                sms_workerService sms_WorkerService = new Bralera.Models.sms_workerService();

                Dictionary<string, int> WorkOrderCountInfo = new Dictionary<string, int>();

                // Reads the worker's IsStationLeader flag by WorkerCode, and it alone decides
                // whether any count query runs.
                var IsLeader = sms_WorkerService.GetField<bool>(ParamQuery.Instance().Select("IsStationLeader").From("sms_worker ").AndWhere("WorkerCode", workerID));

                if (IsLeader)
                {
                    sms_WorkOrderService sms_service = new sms_WorkOrderService();

                    // Each per-type count covers work orders dispatched by this worker with status
                    // 613 or 731 and no WorkerID, whether null or empty, filtered to one
                    // ServiceType. The type code is the dictionary key.
                    var RepairServiceCount = sms_service.GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerID)
                    .AndWhere("ServiceType", 116)
                    .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL)
                    .AndWhere("Status", "(Status= '" + 613 + "' or Status= '" + 731 + "' )", Cp.SQL));
                    WorkOrderCountInfo.Add("116", RepairServiceCount);

                    var PackSaleServiceCount = sms_service.GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerID)
                    .AndWhere("ServiceType", 117)
                    .AndWhere("Status", "(Status= '" + 613 + "' or Status= '" + 731 + "' )", Cp.SQL)
                    .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL));
                    WorkOrderCountInfo.Add("117", PackSaleServiceCount);

                    var RemoteAudioGuidanceCount = sms_service.GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerID)
                    .AndWhere("ServiceType", 118)
                    .AndWhere("Status", "(Status= '" + 613 + "' or Status= '" + 731 + "' )", Cp.SQL)
                    .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL));
                    WorkOrderCountInfo.Add("118", RemoteAudioGuidanceCount);

                    var IntentionCustomerRepairCount = sms_service.GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerID)
                    .AndWhere("ServiceType", 1277)
                    .AndWhere("Status", "(Status= '" + 613 + "' or Status= '" + 731 + "' )", Cp.SQL)
                    .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL));
                    WorkOrderCountInfo.Add("1277", IntentionCustomerRepairCount);

                    var StoreInspectionCount = sms_service.GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerID)
                    .AndWhere("ServiceType", 119)
                    .AndWhere("Status", "(Status= '" + 613 + "' or Status= '" + 731 + "' )", Cp.SQL)
                    .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL));
                    WorkOrderCountInfo.Add("119", StoreInspectionCount);

                    sms_AlarmTaskService sms_AlarmTaskService = new Bralera.Models.sms_AlarmTaskService();
                    // Alarm tasks use the same dispatcher, status and unassigned filters but have
                    // no service type. They are stored under key "998".
                    var OperationsTaskCount = sms_AlarmTaskService.GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_AlarmTask").AndWhere("DispatchWorkerID", workerID)
                   .AndWhere("Status", "(Status= '" + 613 + "' or Status= '" + 731 + "' )", Cp.SQL)
                   .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL));
                    WorkOrderCountInfo.Add("998", OperationsTaskCount);

                    // This count drops the ServiceType filter, so it covers the five typed counts
                    // above plus any other types.
                    var TASKCount = sms_service.GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerID)
                  .AndWhere("Status", "(Status= '" + 613 + "' or Status= '" + 731 + "' )", Cp.SQL)
                  .AndWhere("WorkerID", "(WorkerID is null or WorkerID='')", Cp.SQL));
                    // Key "999" is the grand total. For example, 6 unassigned work orders plus 2
                    // alarm tasks gives 8.
                    WorkOrderCountInfo.Add("999", TASKCount + OperationsTaskCount);
                }


                // All keys are present even when a count is zero, because each query's result is
                // added without a check.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(WorkOrderCountInfo), "操作成功！", context);
            }
        }
        #endregion
    }
}
