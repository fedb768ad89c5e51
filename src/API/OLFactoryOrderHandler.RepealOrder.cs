/*
 * Cancels a factory work order for an external caller. It finds the open order by its factory
 * order number and checks the cancel reason against the enabled BrandData codes. If the device has
 * a maintenance log with ReviewStatus "621", it adds a review entry for it. It then sets the order
 * to the repair status and writes a history entry. Each failed check sends one error reply and
 * returns, and any exception is sent back as its text.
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
        /// <summary>
        /// 取消工单
        /// </summary>
        protected void RepealOrder(HttpContext context, AcceptWorkOrder model)
        {
            var action = model.data.action;
            var data = model.data.data;
            try
            {
                var updataRealRows = 0;
                sms_WorkOrderService serviceBase = new sms_WorkOrderService();
                string order_number = action.order_number;
                // Orders already at the repair status are left out of the lookup. The update below
                // sets that same status, so a second cancel with the same number gets the "already
                // cancelled" reply.
                sms_WorkOrder sms_WorkOrder = serviceBase.GetModel(ParamQuery.Instance().Select("WorkOrderID,DeviceNo").AndWhere("FactoryWO",order_number).AndWhere("Status", ((int)WorkOrder_StatusEnum.repair).ToString(), Cp.NotEqual), true) ?? new Bralera.Models.sms_WorkOrder();
                // GetModel gives null when nothing matches; an empty model stands in, so an empty
                // WorkOrderID means "not found".
                if (string.IsNullOrEmpty(sms_WorkOrder.WorkOrderID))
                {
                    APIUtility.OLAjaxReturnInfo("", "该工单已被取消", System.Net.HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                sys_codeService codeService = new sys_codeService();
                // The reason text must exactly match the Text of an enabled BrandData code. The
                // matched Code only decides whether to go on, and the raw reason text is what gets
                // stored below.
                string Code = (codeService.GetModel(ParamQuery.Instance().Select("Code").AndWhere("CodeType", "BrandData").AndWhere("Text", data.cancel_reason).AndWhere("IsEnable", 1)) ?? new sys_code()).Code;
                if (string.IsNullOrEmpty(Code))
                {
                    APIUtility.OLAjaxReturnInfo("", "取消原因未匹配", System.Net.HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                sms_maintainLog sms_MaintainLog = new sms_maintainLogService().GetModel(ParamQuery.Instance()
                    .AndWhere("deviceNo", sms_WorkOrder.DeviceNo)
                        .AndWhere("ReviewStatus", "621"), true);
                // The review entry is written only when a maintenance log is found. An ID of 0
                // counts the same as no match.
                if (sms_MaintainLog!=null&& sms_MaintainLog.ID!=0)
                {
                    new sms_ReviewLogService().Insert(ParamInsert.Instance().Column("ReviewLogId", ApiUtils.GetGUID())
                                    .Column("ReviewResult", data.cancel_reason)
                                        .Column("Reason", action.remarks)
                                            .Column("Remark", sms_WorkOrder.WorkOrderID + "制单后取消")
                                           .Column("ReviewPerson", "zenreza" + action.Operator)
                                            .Column("ReviewData", DateTime.Now)
                                                .Column("MaintainLogId", sms_MaintainLog.ID));
                }
                // The update is keyed on the WorkOrderID from the lookup, not on the factory
                // number. The returned row count decides which reply is sent.
                updataRealRows = serviceBase.Update(ParamUpdate.Instance()
                            .Column("Remark", action.type + ":" + action.remarks + "  " + data.cancel_reason)
                            .Column("Status", ((int)WorkOrder_StatusEnum.repair).ToString())
                                .Column("CancelReason", "1541")
                                    .Column("UpdatePerson", "zenreza" + action.Operator)
                                        .Column("UpdateDate", DateTime.Now)
                                            .Where("WorkOrderID", sms_WorkOrder.WorkOrderID));

                if (updataRealRows > 0)
                {
                    APIUtility.OLAjaxReturnInfo(model.key, "succeed", 0, context, "ReminderOrder");
                    // The history entry joins type, reason and remarks and records the repair
                    // status, after the success reply has been written.
                    serviceBase.InsertWorkOrderLog(sms_WorkOrder.WorkOrderID, action.type + "-" + data.cancel_reason + ":" + action.remarks, ((int)WorkOrder_StatusEnum.repair).ToString(), "zenreza" + action.Operator, "", "");
                }
                else
                {
                    APIUtility.OLAjaxReturnInfo("", "未找到指定工单!",  System.Net.HttpStatusCode.NotImplemented, context, "0");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any lookup or write end here, and the reply carries the
                // exception's full ToString text.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
