/*
 * Builds one worker's day plan of work orders for an HTTP request. It reads a day offset and a
 * status, queries the signed-in worker's orders for that day and attaches each order's device
 * products. It then groups the orders by time slot and returns the groups as JSON. The status
 * decides which date and slot columns filter and order the orders, and any other status leaves the
 * list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单API处理程序
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        protected void GetWorkPlan(Bralera.Models.SecureWorker user, System.Web.HttpContext context)
        {



            int num =CheckNum(context.Request["appointDate"]);

            string status = context.Request["status"];
            if (string.IsNullOrEmpty(status))
            {
                // A missing or empty status falls back to "731", so the second query branch runs.
                status = "731";
            }
            
            DateTime planDate = DateTime.Now;
            // The offset shifts today's date, so num = 1 on the 10th gives the 11th; the
            // yyyy-MM-dd format then drops the time of day.
            planDate = planDate.AddDays(num);
            String date = planDate.ToString("yyyy-MM-dd");
            List<object> workorderPlanList = new List<object>();
            var svc = new Bralera.Models.sms_WorkOrderService();
            // Both queries substitute this text for a null slot, so the default group below
            // collects those rows.
            string DefaultSlot = "00:00-24:00";
            // "613" matches WorkerAppointDate to the date string. "731" compares ExpectDate by
            // whole days through DATEDIFF, so a time part on ExpectDate still matches.
            if (status == "613")
            {
                //计划服务
               
                workorderPlanList = svc.GetDynamicList(ParamQuery.Instance()
                        .Select($"WorkerAppointDate  WorkerDate,isnull(WorkerTimeSlot,'{DefaultSlot}') WorkerSlot,C.DetailAddress ,B.Mobile,B.Name,A.WorkOrderID,d.Text ServiceType  ")
                        .From(" sms_WorkOrder A INNER JOIN sms_Consumer B  on A.ConsumerID=b.ConsumerID inner join sms_ConsumerAddress C on A.ConsumerAddressId=C.ID\r\n                    LEFT JOIN sys_code D on A.ServiceType=d.Code")
                        .AndWhere("A.Status", status).AndWhere("WorkerAppointDate", date).AndWhere("A.WorkerID", user.WorkerCode)
                        .OrderBy("WorkerTimeSlot,A.WorkerAppointedTime ASC"));
            }
            else if (status == "731")
            {

                //计划工单
                workorderPlanList = svc.GetDynamicList(ParamQuery.Instance()
                        .Select($"CONVERT(varchar(100), ExpectDate, 23)  WorkerDate,isnull(ExpectTimeSlot,'{DefaultSlot}') WorkerSlot,C.DetailAddress ,B.Mobile,B.Name,A.WorkOrderID,d.Text ServiceType  ")
                        .From(" sms_WorkOrder A INNER JOIN sms_Consumer B on A.ConsumerID=b.ConsumerID inner join sms_ConsumerAddress C on A.ConsumerAddressId=C.ID\r\n                        LEFT JOIN sys_code D on A.ServiceType=d.Code")
                        .AndWhere("A.Status", status).AndWhere("ExpectDate", "DATEDIFF(DAY,'" + date + "',ExpectDate)=0", Cp.SQL).AndWhere("A.WorkerID", user.WorkerCode)
                        .OrderBy("ExpectTimeSlot,A.CreateDate ASC"));
            }

            List<object> workorderPlanList2 = new List<object>();
            foreach (var x in workorderPlanList)
            {
                // The cast lets a Product key be added to the row; it throws if a row is not a
                // string-keyed dictionary.
                var v = (IDictionary<string, object>)x;
                string billNo = ((dynamic)x).WorkOrderID.ToString();
                // Runs one query per order and keeps only non-deleted products of the device
                // equipment type.
                var productList = svc.GetDynamicList(ParamQuery.Instance()
                      .Select("Name,model")
                      .From("sms_WorkOrderProducts")
                      .AndWhere("BillNo", billNo)
                      .AndWhere("IsDeleted", 0)
                      .AndWhere("EquipmentType", Bralera.Web.Areas.Sms.Models.sms_materialService.Device));
                v["Product"] = productList;
                workorderPlanList2.Add(x);
            }

            // The enabled TimeSlot codes, in seq order, define the groups that follow the default
            // group.
            var timeSlotList = new Bralera.Models.sys_codeService().GetDynamicList(ParamQuery.Instance()
                .AndWhere("codeType", "TimeSlot")
                .AndWhere("IsEnable", 1)
                .OrderBy("seq asc"));
            var rows = new List<object>();



            dynamic edefault = new System.Dynamic.ExpandoObject();
            edefault.text = DefaultSlot;
            // The default group comes first and takes entries whose slot is empty or the default slot text.
            edefault.rows = workorderPlanList2.Where(x => ((string)((dynamic)x).WorkerSlot) == "" || ((string)((dynamic)x).WorkerSlot) == DefaultSlot).ToList();

            rows.Add(edefault);
            foreach (dynamic item in timeSlotList)
            {
                dynamic e = new System.Dynamic.ExpandoObject();
                e.text = item.Text;
                // A row whose slot text matches no enabled code lands in no group, yet the count
                // sent below still includes it.
                e.rows = workorderPlanList2.Where(x => ((string)((dynamic)x).WorkerSlot) == item.Text).ToList();

                rows.Add(e);
            }

            // The result carries the status, the number of queried orders and the grouped rows.
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(new GroupedListResult<string, int, List<object>>(status, workorderPlanList.Count, rows)), "操作成功!", context);
        }
    }
}
