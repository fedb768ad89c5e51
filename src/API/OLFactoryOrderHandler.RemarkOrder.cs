/*
 * Adds a remark to a factory work order. It finds the order by the request's order number,
 * skipping orders in repair status. It then writes the remark, sets the reminder flag and the
 * updater, replies with success, and finally inserts a log entry. Any exception ends in a
 * NotImplemented reply.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System;
using System.Net;
using System.Web;

namespace Bralera.Web.WebAPI.API
{
    public partial class OLFactoryOrderHandler : OLBaseHandler
    {

        protected void RemarkOrder(HttpContext context, AcceptWorkOrder model)
        {
            dynamic reqModel = model.data.action;
            try
            {
                int resumeCount = 0;
                sms_WorkOrderService serviceResume = new sms_WorkOrderService();
                string word = reqModel.order_number;
                // Only WorkOrderID is selected. A null result becomes an empty object, so the ID
                // check below also covers a missing order.
                var modelWorkOrder = serviceResume.GetModel(ParamQuery.Instance()
                    .Select("WorkOrderID")
                    .AndWhere("FactoryWO", word)
                    .AndWhere("Status", ((int)WorkOrder_StatusEnum.repair).ToString(), Cp.NotEqual), true) ?? new sms_WorkOrder();
                if (string.IsNullOrEmpty(modelWorkOrder.WorkOrderID))
                {
                    APIUtility.OLAjaxReturnInfo("", "不存在此工单", HttpStatusCode.NotImplemented, context);
                    return;
                }

                // The remark is type and remarks joined by a colon; type "A" with remarks "late"
                // gives "A:late". The log entry below reuses this text.
                resumeCount = serviceResume.Update(ParamUpdate.Instance()
                    .Column("Remark", reqModel.type + ":" + reqModel.remarks)
                    .Column("IsReminder", 1)
                    .Column("UpdatePerson", "明岚" + reqModel.Operator)
                    .Column("UpdateDate", DateTime.Now)
                    .Where("WorkOrderID", modelWorkOrder.WorkOrderID));
                if (resumeCount <= 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    return;
                }
                // The success reply is written before the log insert runs, so an exception from
                // the insert reaches the catch below after this reply.
                APIUtility.OLAjaxReturnInfo(model.key, "succeed", 0, context, "RemarkOrder");

                serviceResume.InsertWorkOrderLog(modelWorkOrder.WorkOrderID, reqModel.type + ":" + reqModel.remarks, "", "明岚"
                    + reqModel.Operator, "", "");

            }
            catch (Exception)
            {
                APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context);
            }
        }

    }
}
