/*
 * Handles auditing of work orders for the calling worker, whose WorkerCode is matched against each
 * order's StandCode. GetAuditWorkTypeCount counts the worker's orders by status and approval
 * state, optionally only those assigned today, this week or this month, and returns three totals:
 * pending, passed and rejected. AuditWorkOrder first checks that the order belongs to the worker.
 * It then updates the status and approval fields according to the verdict and writes a log entry.
 * On a pass whose log write returns a positive result, it reloads the order to generate a
 * follow-up questionnaire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class GCWorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取工单审核数量，按审核类型获取工单数量
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetAuditWorkTypeCount(SecureWorker user, HttpContext context)
        {
            // Every count is limited to orders whose StandCode equals this worker code.
            string standCode = user.WorkerCode;
            string flagtime = context.Request["flagtime"];
            //本日 本周 本月
            string strTime = string.Empty;
            // Only "0", "1" and "2" set a filter, for day, week and month. Any other or missing
            // value leaves strTime empty, so all of the worker's orders are counted.
            if (flagtime == "0")
            {
                strTime = "DateDiff(dd,AssignTime,getdate())=0 ";
            }
            if (flagtime == "1")
            {
                strTime = "datediff(week,AssignTime,getdate())=0 ";
            }
            if (flagtime == "2")
            {
                strTime = "datediff(month,AssignTime,getdate())=0 ";
            }

            // Each row holds the count for one combination of status name, status and approval
            // state. For example, two GCApproval rows with counts 3 and 2 give auditNum 5.
            ParamQuery query = ParamQuery.Instance().Select(" COUNT(*) as WorkCount, Status, StatusName,ApproveState").From("[dbo].[gc_WorkOrder]").AndWhere("StandCode ", standCode)
            .GroupBy("StatusName ,Status,ApproveState");
            if (!string.IsNullOrEmpty(strTime))
            {
                // strTime already holds a complete DATEDIFF condition on AssignTime and is passed
                // with Cp.SQL.
                query.AndWhere("AssignTime ", strTime, Cp.SQL);
            }

            List<dynamic> reslut = new gc_WorkOrderService().GetDynamicList(query);
            // Status is compared as the enum's integer written as a string. Each total adds
            // WorkCount over every matching group, and the result is cast to int because the rows
            // are dynamic.
            int auditNum = (int)reslut.Where(p => p.Status == ((int)SystemCodes.WorkOrderStatus.GCApproval).ToString()).Sum(p => p.WorkCount);
            int passAudit = (int)reslut.Where(p => p.ApproveState == "passed").Sum(p => p.WorkCount);
            int rejectAudit = (int)reslut.Where(p => p.ApproveState == "rejected").Sum(p => p.WorkCount);

            // The reply always lists three entries in a fixed order: audit, passed, rejected.
            List<AuditWorkType> listAudit = new List<AuditWorkType>();
            listAudit.Add(new AuditWorkType { Count = auditNum, AuditStatus = "audit", AuditStatusName = "未审核" });
            listAudit.Add(new AuditWorkType { Count = passAudit, AuditStatus = "passed", AuditStatusName = "审核通过" });
            listAudit.Add(new AuditWorkType { Count = rejectAudit, AuditStatus = "rejected", AuditStatusName = "审核不通过" });

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(listAudit), "操作成功", context);
        }


        protected void AuditWorkOrder(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string AuditState = context.Request["AuditState"];
            string AuditReason = context.Request["AuditReason"];
            int nRet = 0;
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            gc_WorkOrderService serviceWork = new gc_WorkOrderService();
            // The order must exist with StandCode equal to the caller's WorkerCode; otherwise the
            // request gets a Forbidden reply and nothing is changed.
            gc_WorkOrder owned = serviceWork.GetModel(ParamQuery.Instance().Select("WorkOrderID").AndWhere("WorkOrderID", WorkOrderID).AndWhere("StandCode", user.WorkerCode), true);
            if (owned == null)
            {
                APIUtility.AjaxFail("0", "无权审核该工单！", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            // The organization name fills both organization arguments of the log entry in either
            // branch.
            sms_worker organize = new Bralera.Models.sms_workerService().GetModel(ParamQuery.Instance().Select("OrganizeName").AndWhere(sms_worker._.WorkerCode, user.WorkerCode), true);
            // Only the exact value "passed" approves; any other AuditState, including empty or
            // missing, takes the rejection branch.
            if (AuditState == "passed")
            {
                nRet = serviceWork.Update(ParamUpdate.Instance()
                    .Column(gc_WorkOrder._.Status, ((int)SystemCodes.WorkOrderStatus.GCSucceed).ToString())
                    .Column(gc_WorkOrder._.StatusName, "待回访")
                    .Column(gc_WorkOrder._.ApprovePerson, user.WorkerName)
                    .Column(gc_WorkOrder._.ApproveState, "passed")
                    .Column(gc_WorkOrder._.ApproveDate, DateTime.Now)
                    .Column(gc_WorkOrder._.BackRemark, AuditReason)
                    .Column(gc_WorkOrder._.UpdatePerson, user.WorkerName)
                    .Column(gc_WorkOrder._.UpdateDate, DateTime.Now)
                    .AndWhere(gc_WorkOrder._.WorkOrderID, WorkOrderID));
                //添加工单日志
                nRet = new sms_WorkOrderService().InsertWorkOrderLog(WorkOrderID, "监理审核完成！", ((int)SystemCodes.WorkOrderStatus.GCSucceed).ToString(), user.WorkerName, organize.OrganizeName, organize.OrganizeName);

                // nRet here comes from the log insert, so the questionnaire step depends on that
                // result rather than on the update's.
                if (nRet > 0)
                {
                    // The order is reloaded by ID alone, with the fields passed on to
                    // questionnaire generation.
                    gc_WorkOrder order = serviceWork.GetModel(ParamQuery.Instance().Select("IndustryType,ServiceType,ServicePoint,WorkerCode,ManagerCode,WorkOrderID,ProjectNO").AndWhere("WorkOrderID", WorkOrderID), true);
                    //获取回访问卷
                    nRet = new sms_QuestionnaireService().GetGCQuestionnaire(null, order);
                }
            }
            else
            {
                // A rejection moves the order to QaApproval and stores "rejected" together with
                // AuditReason in BackRemark.
                nRet = serviceWork.Update(ParamUpdate.Instance()
                    .Column(gc_WorkOrder._.Status, ((int)SystemCodes.WorkOrderStatus.QaApproval).ToString())
                    .Column(gc_WorkOrder._.StatusName, "财务待审核")
                    .Column(gc_WorkOrder._.ApprovePerson, user.WorkerName)
                    .Column(gc_WorkOrder._.ApproveState, "rejected")
                    .Column(gc_WorkOrder._.ApproveDate, DateTime.Now)
                    .Column(gc_WorkOrder._.BackRemark, AuditReason)
                    .Column(gc_WorkOrder._.UpdatePerson, user.WorkerName)
                    .Column(gc_WorkOrder._.UpdateDate, DateTime.Now)
                    .AndWhere(gc_WorkOrder._.WorkOrderID, WorkOrderID));
                //添加工单日志
                nRet = new sms_WorkOrderService().InsertWorkOrderLog(WorkOrderID, "客服审核完成！", ((int)SystemCodes.WorkOrderStatus.QaApproval).ToString(), user.WorkerName, organize.OrganizeName, organize.OrganizeName);
            }
            // The success reply is sent whatever nRet holds after either branch.
            APIUtility.AjaxSuccess("0", "操作成功！", context);
        }
    }
}
