/*
 * Handles a quality-inspection callback for a factory work order: the newest work order whose
 * FactoryWO matches action.order_number is looked up, then action.type picks one of two branches.
 * One branch marks the order ServiceStatus.完结. The other returns it to ServiceStatus.开始 and also
 * writes maintenance, review and service log records for its device. Each branch writes a success
 * or failure response through APIUtility.OLAjaxReturnInfo and, on success, a work order log entry.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;


namespace Bralera.Web.WebAPI.API
{
    public partial class OLFactoryOrderHandler : OLBaseHandler
    {
        protected void CheckQualityInform(HttpContext context, AcceptWorkOrder model)
        {
            // action carries order_number, type, Operator and remarks, and data carries
            // quality_result; as dynamic values their members are resolved only at run time.
            dynamic action = model.data.action;
            dynamic data = model.data.data;
            try
            {
                int result = 0;
                sms_WorkOrderService orderNo = new sms_WorkOrderService();

                // Only WorkOrderID and DeviceNo are selected, and if several orders share a
                // FactoryWO the newest by CreateDate wins. A null result becomes an empty model,
                // so the check below treats it as not found.
                sms_WorkOrder dd = orderNo.GetModel(ParamQuery.Instance().Select("top 1 WorkOrderID,DeviceNo").AndWhere("FactoryWO", action.order_number).OrderBy(" CreateDate desc ")) ?? new sms_WorkOrder();

                if (string.IsNullOrEmpty(dd.WorkOrderID))
                {
                    APIUtility.OLAjaxReturnInfo("", "不存在此工单", System.Net.HttpStatusCode.NotImplemented, context, "0");
                    return;
                }


                // Assigning the dynamic value to a string makes the comparisons below plain string
                // equality; a value matching neither branch leaves the try block without writing a
                // response.
                string type = action.type;
                if (type == "结束工单")
                {
                    // Remark joins type, quality_result and remarks, so type T, result OK and
                    // remarks none give "T-OK:none". CancelReason and UpdatePerson get the
                    // operator with a fixed prefix.
                    result = orderNo.Update(
                      ParamUpdate.Instance().Column("Status", ((int)ServiceStatus.完结).ToString())
                      .Column("Remark", action.type + "-" + data.quality_result + ":" + action.remarks).Column("CancelReason", "华拓" + action.Operator)
                      .Column("UpdatePerson", "华拓" + action.Operator).Column("UpdateDate", DateTime.Now).Where("WorkOrderID", dd.WorkOrderID)
                      );
                    if (result > 0)
                    {
                        // The success response is written before the log insert runs.
                        APIUtility.OLAjaxReturnInfo(model.key, "succeed", 0, context, "CheckQualityInform");

                        orderNo.InsertWorkOrderLog(dd.WorkOrderID, action.type + "-" + data.quality_result + ":" + action.remarks, ((int)ServiceStatus.完结).ToString(), "华拓" + action.Operator, "", "");
                    }
                    else
                        APIUtility.OLAjaxReturnInfo("", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented, context, "0");
                }
                else if (type == "重新办理")
                {
                    // Unlike the other branch, this update leaves Remark unchanged and stamps
                    // LastOperateDate.
                    result = orderNo.Update(
                       ParamUpdate.Instance().Column("Status", ((int)ServiceStatus.开始).ToString()).Column("LastOperateDate", DateTime.Now)
                      .Column("CancelReason", "华拓" + action.Operator)
                       .Column("UpdatePerson", "华拓" + action.Operator).Column("UpdateDate", DateTime.Now).Where("WorkOrderID", dd.WorkOrderID)
                       );

                    //服务审批记录
                    new sms_maintainLogService().Update(ParamUpdate.Instance().Column("ReviewStatus", "620").AndWhere("deviceNo", dd.DeviceNo));

                    // Reads back one of the device's log rows now at ReviewStatus 620, so the
                    // review record can point to it through MaintainLogId; an ID of 0 counts as no
                    // row.
                    var maintainLogModel = new sms_maintainLogService().GetModel(ParamQuery.Instance().AndWhere("deviceNo", dd.DeviceNo).AndWhere("ReviewStatus", "620"), true);
                    if (maintainLogModel != null && maintainLogModel.ID != 0)
                    {
                        new sms_ReviewLogService().Insert(
                            ParamInsert.Instance()
                            .Column("ReviewLogId", ApiUtils.GetGUID())
                            .Column("ReviewResult", "取消工单恢复").Column("Reason", "")
                            .Column("Remark", dd.WorkOrderID + "制单工单恢复")
                            .Column("ReviewPerson", "华拓" + action.Operator)
                            .Column("ReviewData", DateTime.Now).Column("MaintainLogId", maintainLogModel.ID));

                    }
                    //增加工单服务日志
                    new sms_serviceLogService().Insert(ParamInsert.Instance().Column("WorkOrderID", dd.WorkOrderID).Column("OperateOrgnaize", "")
                                .Column("OperaterCode", "华拓" + action.Operator)
                                .Column("OperateDate", DateTime.Now).Column("OperateType", "Update")
                                .Column("Remark", "取消工单恢复，").Column("ServiceStatus", ((int)ServiceStatus.开始).ToString()));

                    // result reflects only the work order update; the maintenance and service log
                    // writes above run whatever its value.
                    if (result > 0)
                    {
                        APIUtility.OLAjaxReturnInfo(model.key, "succeed", 0, context, "CheckQualityInform");
                        orderNo.InsertWorkOrderLog(dd.WorkOrderID, action.type + "-" + data.quality_result + ":" + action.remarks, ((int)ServiceStatus.开始).ToString(), "华拓" + action.Operator, "", "");
                    }
                    else
                        APIUtility.OLAjaxReturnInfo("", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented, context, "0");

                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a dynamic member access or a service call,
                // gets the same generic failure response as a failed update.
                APIUtility.OLAjaxReturnInfo("", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented, context, "0");
                return;
            }
        }
    }
}
