/*
 * Counts the work orders and alarm tasks that belong to the caller's site and returns them to the
 * client as one JSON dictionary. The site code is looked up in sys_user by the worker's code. It
 * is cut to its first four characters unless the HunHeBuShu setting is "true", and it falls back
 * to the worker's own OrganizeCode. Seven count(*) queries share the same site filter and optional
 * keyword filter: five are each fixed to one ServiceType, one runs over sms_AlarmTask and one over
 * every work order.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 审核员分配工单 身边工单数统计
        /// </summary>
        protected void GetClerkDistributeAgainWorkCount(SecureWorker user, HttpContext context)
        {
            // The worker code is matched against UserMobile below, so it must hold the same value
            // as the mobile stored in sys_user for the lookup to find a row.
            string userMobile = user.WorkerCode;
            var sms_workerService = new sms_workerService();
            // Keys are the ServiceType codes as strings, plus "998" for alarm tasks and "999" for
            // the total; Add throws on a repeated key, so each key may be added only once.
            Dictionary<string, int> returnModel = new Dictionary<string, int>();
            var orderService = new sms_WorkOrderService();

            // A null result, or a user with no OrganizeCode, sends the code to the fallback branch
            // below.
            sys_user sys_userModel = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", userMobile), true);

            string mainOrganizeCode = "";//当前网点标识
            if (sys_userModel != null && !string.IsNullOrEmpty(sys_userModel.OrganizeCode))
            {
                SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
                // Only the exact lower-case string "true" keeps the full code; "True" or any other
                // value takes the truncating branch.
                if (!string.IsNullOrEmpty(siteSettings.HunHeBuShu) && siteSettings.HunHeBuShu == "true")
                {
                    mainOrganizeCode = sys_userModel.OrganizeCode;
                }
                else
                {
                    // For example "01020304" becomes "0102", while "012" is kept as is; the site
                    // filters compare with '=', so only orders whose point equals this shortened
                    // code are counted.
                    mainOrganizeCode = sys_userModel.OrganizeCode.Length > 4 ? sys_userModel.OrganizeCode.Substring(0, 4) : sys_userModel.OrganizeCode;
                }
            }
            else
            {
                // Used when no sys_user row matches or its OrganizeCode is empty.
                mainOrganizeCode = user.OrganizeCode;
            }

            //安装
            var onlyWarranty_Query = ParamQuery.Instance()
               .Select("count(*)")
               .From(@"sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
               .AndWhere("a.ServiceType", 116)
               .AndWhere("A.ReceivePoint", string.Format("(A.ReceivePoint='{0}' or A.ServicePoint='{0}')", mainOrganizeCode), Cp.SQL)
               .AndWhere("A.Status", "( (A.Status= '731' and isnull(WorkerID,'')!='') or (A.IsDistribution_CSM='1' and A.Status= '608') )", Cp.SQL);

            // One keywords value feeds every query, so all counts are narrowed by the same search
            // text; an empty or missing value leaves the filter off.
            string keywords = context.Request["keywords"];
            if (!string.IsNullOrEmpty(keywords))
            {
                // Each single quote is doubled so it stays literal text inside the quoted LIKE
                // patterns, e.g. O'Neil becomes O''Neil.
                keywords = keywords.Replace("'", "''");
                // An empty field name with Cp.SQL adds the fragment as written; an order matches
                // when the text appears anywhere in its number, the consumer's RVPerson, name,
                // mobile or tel, or the detail address.
                onlyWarranty_Query.AndWhere("", string.Format("" +
                            " (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%'" +
                            " or B.Tel like '%{0}%' or c.DetailAddress like '%{0}%')", keywords), Cp.SQL);
            }


            // The status filter counts an order in status 731 with a non-empty WorkerID, or one
            // flagged IsDistribution_CSM='1' in status 608; every other work order query repeats
            // this exact condition, so a change must be made in each of them.
            int onlyWarranty_Count = orderService.GetField<int>(onlyWarranty_Query);
            returnModel.Add("116", onlyWarranty_Count);

            //带充电工单
            var repair_Query = ParamQuery.Instance()
                .Select("count(*)")
                .From(@"sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                .AndWhere("a.ServiceType", 117)
                .AndWhere("A.ReceivePoint", string.Format("(A.ReceivePoint='{0}' or A.ServicePoint='{0}')", mainOrganizeCode), Cp.SQL)
                .AndWhere("A.Status", "( (A.Status= '731' and isnull(WorkerID,'')!='') or (A.IsDistribution_CSM='1' and A.Status= '608') )", Cp.SQL);

            // Because of the left joins, orders with no consumer or address row still count when
            // no keywords are given, but once keywords are set they can only match on WorkOrderID.
            if (!string.IsNullOrEmpty(keywords))
            {
                repair_Query.AndWhere("", string.Format("" +
                             " (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%'" +
                             " or B.Tel like '%{0}%' or c.DetailAddress like '%{0}%')", keywords), Cp.SQL);
            }


            int repair_xx_count = orderService.GetField<int>(repair_Query);
            returnModel.Add("117", repair_xx_count);

            //维修工单
            var repairCousumerIDQuery = ParamQuery.Instance()
                .Select("count(*)")
                .From(@"sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                .AndWhere("a.ServiceType", 118)
                .AndWhere("A.ReceivePoint", string.Format("(A.ReceivePoint='{0}' or A.ServicePoint='{0}')", mainOrganizeCode), Cp.SQL)
                .AndWhere("A.Status", "( (A.Status= '731' and isnull(WorkerID,'')!='') or (A.IsDistribution_CSM='1' and A.Status= '608') )", Cp.SQL);

            if (!string.IsNullOrEmpty(keywords))
            {
                repairCousumerIDQuery.AndWhere("", string.Format("" +
                              "  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%'" +
                              " or B.Tel like '%{0}%' or c.DetailAddress like '%{0}%')", keywords), Cp.SQL);
            }


            int repairCousumerID_count = orderService.GetField<int>(repairCousumerIDQuery);
            returnModel.Add("118", repairCousumerID_count);

            //备机工单
            var standbyMachineQuery = ParamQuery.Instance()
                .Select("count(*)")
                .From(@"sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                .AndWhere("a.ServiceType", 1277)
                .AndWhere("A.ReceivePoint", string.Format("(A.ReceivePoint='{0}' or A.ServicePoint='{0}')", mainOrganizeCode), Cp.SQL)
                .AndWhere("A.Status", "( (A.Status= '731' and isnull(WorkerID,'')!='') or (A.IsDistribution_CSM='1' and A.Status= '608') )", Cp.SQL);

            if (!string.IsNullOrEmpty(keywords))
            {
                standbyMachineQuery.AndWhere("", string.Format("" +
                              "  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%'" +
                              " or B.Tel like '%{0}%' or c.DetailAddress like '%{0}%')", keywords), Cp.SQL);
            }


            int standbyMachineQuery_count = orderService.GetField<int>(standbyMachineQuery);
            returnModel.Add("1277", standbyMachineQuery_count);
            //巡检工单
            var inspectionQuery = ParamQuery.Instance()
                .Select("count(*)")
                .From(@"sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                .AndWhere("a.ServiceType", 119)
                .AndWhere("A.ReceivePoint", string.Format("(A.ReceivePoint='{0}' or A.ServicePoint='{0}')", mainOrganizeCode), Cp.SQL)
                .AndWhere("A.Status", "( (A.Status= '731' and isnull(WorkerID,'')!='') or (A.IsDistribution_CSM='1' and A.Status= '608') )", Cp.SQL);

            if (!string.IsNullOrEmpty(keywords))
            {
                inspectionQuery.AndWhere("", string.Format("" +
                              "  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%'" +
                              " or B.Tel like '%{0}%' or c.DetailAddress like '%{0}%')", keywords), Cp.SQL);
            }


            int inspection_xx_count = orderService.GetField<int>(inspectionQuery);
            returnModel.Add("119", inspection_xx_count);

            // Alarm tasks are counted through their own service; unlike the work order queries
            // there is no ServiceType filter and the status test is 731 alone, without the
            // WorkerID condition.
            var sms_AlarmTaskService = new sms_AlarmTaskService();
            //预警工单
            var warningQuery = ParamQuery.Instance()
                .Select("count(*)")
                .From(@"sms_AlarmTask a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
              .AndWhere("A.ReceivePoint", string.Format("(A.ReceivePoint='{0}' or A.ServicePoint='{0}')", mainOrganizeCode), Cp.SQL)
                .AndWhere("a.Status", "(a.Status= '731' )", Cp.SQL);

            if (!string.IsNullOrEmpty(keywords))
            {
                // The same six-column keyword fragment is reused here against the sms_AlarmTask
                // alias.
                warningQuery.AndWhere("", string.Format("" +
                              "  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%'" +
                              " or B.Tel like '%{0}%' or c.DetailAddress like '%{0}%')", keywords), Cp.SQL);
            }


            int warningQuery_xx_count = sms_AlarmTaskService.GetField<int>(warningQuery);
            // Stored under "998" and also added into the total below.
            returnModel.Add("998", warningQuery_xx_count);


            //全部工单
            var allOrdersQuery = ParamQuery.Instance()
                .Select("count(*)")
                .From(@"sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                .AndWhere("A.ReceivePoint", string.Format("(A.ReceivePoint='{0}' or A.ServicePoint='{0}')", mainOrganizeCode), Cp.SQL)
                .AndWhere("A.Status", "( (A.Status= '731' and isnull(WorkerID,'')!='') or (A.IsDistribution_CSM='1' and A.Status= '608') )", Cp.SQL);

            // This query has no ServiceType filter, so it counts orders of every type, including
            // any outside the five counted above.
            if (!string.IsNullOrEmpty(keywords))
            {
                allOrdersQuery.AndWhere("", string.Format("" +
                               " (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%'" +
                               " or B.Tel like '%{0}%' or c.DetailAddress like '%{0}%')", keywords), Cp.SQL);
            }


            int allOrdersQuery_xx_count = orderService.GetField<int>(allOrdersQuery);
            // The total adds alarm tasks to all work orders: 20 matching orders and 3 alarm tasks
            // give 23, and since no type filter applies it can exceed the sum of the five typed
            // counts.
            returnModel.Add("999", allOrdersQuery_xx_count + warningQuery_xx_count);

            // The dictionary is serialized and sent back through AjaxSuccess with the success
            // message.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(returnModel), "操作成功！", context);
        }

    }
}
