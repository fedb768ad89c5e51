/*
 * Handles a factory's request to urge a work order. It looks the order up by the factory's order
 * number, skipping orders in repair status, and rejects orders that are missing or already
 * reminded. Otherwise it stores the remark, flags the order as reminded and writes an operation
 * log.
 */
using System;
using System.Net;
using System.Web;

using Bralera.Utils;
using Bralera.Models;

using Bralera.Core;

namespace Bralera.Web.WebAPI.API
{
    public partial class OLFactoryOrderHandler : OLBaseHandler
    {
         #region 催办工单
        protected void ReminderOrder(HttpContext context, AcceptWorkOrder model)
        {
            dynamic action = model.data.action;
            dynamic data = model.data.data;

            try
            {
                int result = 0;
                sms_WorkOrderService service = new sms_WorkOrderService();
                string factoryWO = action.order_number;
                // GetModel's result is replaced by an empty model when null, so a not-found order
                // is caught by the empty WorkOrderID check.
                var list = service.GetModel(ParamQuery.Instance().Select("WorkOrderID,IsReminder").AndWhere("FactoryWO", factoryWO).AndWhere("Status", ((int)WorkOrder_StatusEnum.repair).ToString(), Cp.NotEqual)) ?? new sms_WorkOrder();
                if (string.IsNullOrEmpty(list.WorkOrderID))
                {
                    APIUtility.OLAjaxReturnInfo("", "不存在此工单", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (list.IsReminder == true)
                {
                    APIUtility.OLAjaxReturnInfo("", "该工单已被催办过", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // The remark is built as type-reason:remarks, and setting IsReminder to 1 makes
                // any later request for this order stop at the already-reminded check.
                result = service.Update(ParamUpdate.Instance().Column("Remark", action.type + "-" + data.urge_reson + ":" + action.remarks).Column("IsReminder", 1).Column("UpdatePerson", "示例厂家" + action.Operator).Column("UpdateDate", DateTime.Now).Where("WorkOrderID", list.WorkOrderID));
                if (result <= 0)
                    APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                else
                {
                    APIUtility.OLAjaxReturnInfo(model.key, "succeed", 0, context, "ReminderOrder");
                    //插入操作日志
                    service.InsertWorkOrderLog(list.WorkOrderID, action.type + "-" + data.urge_reson + ":" + action.remarks, ((int)WorkLogEnum.催单).ToString(), "示例厂家" + action.Operator, "", "");
                }
            }
            catch (Exception)
            {
                // Any exception here gets the same generic Not Implemented reply.
                APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
            }
        }
        #endregion 


    }
}
