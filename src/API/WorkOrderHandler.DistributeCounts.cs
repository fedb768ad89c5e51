/*
 * Builds counts of pending work orders for each service type and returns them as a JSON
 * dictionary. The keys are the numeric service-type values, plus "998" for alarm tasks and "999"
 * for the overall total. GetClerkDistributeWorkCount works out a receive point from the caller's
 * sys_user organisation code and counts orders awaiting distribution there, narrowed by an
 * optional keywords filter that is added the same way to every query. GetDistributeAgainWorkCount
 * either relays the request to a remote handler, or, for a station leader, counts orders awaiting
 * redistribution that the caller dispatched. Each count comes from its own ParamQuery chain, and
 * the dictionary is written back through APIUtility.AjaxSuccess.
 */
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单管理接口
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {

        /// <summary>
        /// Counts records in WaitDistribution status at the caller's receive point. Five counts
        /// cover single service types, one covers alarm tasks and one covers every work order. The
        /// work-order queries also exclude rows whose IsDistribution_CSM is '1'. Every query gets
        /// the same keyword clause, so the figures stay comparable.
        /// </summary>
        protected void GetClerkDistributeWorkCount(SecureWorker user, System.Web.HttpContext context)
        {
            {
                string workerCode = user.WorkerCode;//工号

                sms_workerService bll = new sms_workerService();
                Dictionary<string, int> dic = new Dictionary<string, int>();

                // The caller's worker code is matched against UserMobile in sys_user. The
                // organisation code found there decides which receive point is counted.
                sys_user sys = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", workerCode), true);//查看管理员是什么等级
                string branchSite = "";

                // If no sys_user row matches, or the row has an empty OrganizeCode, control falls
                // to the else branch and the worker code itself becomes the receive point.
                if (sys != null && !string.IsNullOrEmpty(sys.OrganizeCode))
                {
                    SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
                    // With the HunHeBuShu setting equal to "true", the full organisation code is
                    // used. Any other value, including empty, truncates it below.
                    if (!string.IsNullOrEmpty(siteSettings.HunHeBuShu) && siteSettings.HunHeBuShu == "true")
                    {
                        branchSite = sys.OrganizeCode;
                    }
                    else
                    {
                        // Keeps at most the first four characters. For example, "12345678" becomes
                        // "1234", while "123" stays "123" because Substring only runs when the
                        // length is over four.
                        branchSite = sys.OrganizeCode.Length > 4 ? sys.OrganizeCode.Substring(0, 4) : sys.OrganizeCode;
                    }
                }
                else
                {
                    branchSite = user.WorkerCode;
                }

                // One service instance is shared by all the work-order count queries in this
                // method.
                sms_WorkOrderService sms_WorkOrderService = new sms_WorkOrderService();

                //无序三电订单统计

                Bralera.Core.ParamQuery airConditioningInstallationQuery = ParamQuery.Instance().Select("count(*)")
      .From("sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
      .AndWhere("a.ServiceType", WOrkServiceType.AirConditioningInstallation)
      .AndWhere("a.ReceivePoint", branchSite)
      .AndWhere("A.IsDistribution_CSM", "(A.IsDistribution_CSM!='1')", Cp.SQL)
      .AndWhere("a.Status", "(a.Status= '" + ((int)WOStatus.WaitDistribution).ToString() + "' )", Cp.SQL);

                // Keywords are read once and then reused by every query, so all counts see the
                // same filter.
                string keywords = context.Request["keywords"];//关键字查询
                if (!string.IsNullOrEmpty(keywords))
                {
                    // Each single quote is doubled so that a keyword such as O'Neil stays inside
                    // the quoted LIKE pattern instead of ending it.
                    keywords = keywords.Replace("'", "''");
                }
                if (!string.IsNullOrEmpty(keywords))
                {
                    // The keyword is matched as a substring against the order ID, the consumer's
                    // RVPerson, name, mobile and telephone, and the address detail. A row matching
                    // any one of these is counted.
                    airConditioningInstallationQuery.AndWhere("", string.Format(" (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", keywords), Cp.SQL);
                }

                // GetField reads the single count(*) value as an int.
                int airConditioningInstallationCount = sms_WorkOrderService.GetField<int>(airConditioningInstallationQuery);

                // The key is the enum's integer value as a string. Because Dictionary.Add throws
                // on a duplicate key, every key added in this method must stay distinct.
                dic.Add(((int)WOrkServiceType.AirConditioningInstallation).ToString(), airConditioningInstallationCount);//空调移机







                // Same joins and filters as the query above, but restricted to the
                // AirConditioningOtherRepair service type.
                Bralera.Core.ParamQuery airConditioningOtherRepairQuery = ParamQuery.Instance().Select("count(*)")
    .From("sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
    .AndWhere("a.ServiceType", WOrkServiceType.AirConditioningOtherRepair)
    .AndWhere("a.ReceivePoint", branchSite)
    .AndWhere("A.IsDistribution_CSM", "(A.IsDistribution_CSM!='1')", Cp.SQL)
    .AndWhere("a.Status", "(a.Status= '" + ((int)WOStatus.WaitDistribution).ToString() + "' )", Cp.SQL);

                if (!string.IsNullOrEmpty(keywords))
                {
                    airConditioningOtherRepairQuery.AndWhere("", string.Format(" (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", keywords), Cp.SQL);
                }

                // Count of matching AirConditioningOtherRepair orders at the receive point.
                int airConditioningOtherRepairCount = sms_WorkOrderService.GetField<int>(airConditioningOtherRepairQuery);

                dic.Add(((int)WOrkServiceType.AirConditioningOtherRepair).ToString(), airConditioningOtherRepairCount);//维修





                // Same pattern again for the RefrigeratorInstallation service type.
                Bralera.Core.ParamQuery refrigeratorInstallationQuery = ParamQuery.Instance().Select("count(*)")
   .From("sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
   .AndWhere("a.ServiceType", WOrkServiceType.RefrigeratorInstallation)
   .AndWhere("a.ReceivePoint", branchSite)
   .AndWhere("A.IsDistribution_CSM", "(A.IsDistribution_CSM!='1')", Cp.SQL)
   .AndWhere("a.Status", "(a.Status= '" + ((int)WOStatus.WaitDistribution).ToString() + "' )", Cp.SQL);

                if (!string.IsNullOrEmpty(keywords))
                {
                    refrigeratorInstallationQuery.AndWhere("", string.Format(" (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", keywords), Cp.SQL);
                }

                // Count of matching RefrigeratorInstallation orders.
                int refrigeratorInstallationCount = sms_WorkOrderService.GetField<int>(refrigeratorInstallationQuery);

                dic.Add(((int)WOrkServiceType.RefrigeratorInstallation).ToString(), refrigeratorInstallationCount);//洗衣机移机






                // Same pattern for the RefrigeratorOtherRepair service type.
                Bralera.Core.ParamQuery refrigeratorOtherRepairQuery = ParamQuery.Instance().Select("count(*)")
       .From("sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
       .AndWhere("a.ServiceType", WOrkServiceType.RefrigeratorOtherRepair)
       .AndWhere("a.ReceivePoint", branchSite)
       .AndWhere("A.IsDistribution_CSM", "(A.IsDistribution_CSM!='1')", Cp.SQL)
       .AndWhere("a.Status", "(a.Status= '" + ((int)WOStatus.WaitDistribution).ToString() + " ')", Cp.SQL);

                if (!string.IsNullOrEmpty(keywords))
                {
                    refrigeratorOtherRepairQuery.AndWhere("", string.Format("  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", keywords), Cp.SQL);
                }

                // Count of matching RefrigeratorOtherRepair orders.
                int refrigeratorOtherRepairCount = sms_WorkOrderService.GetField<int>(refrigeratorOtherRepairQuery);

                dic.Add(((int)WOrkServiceType.RefrigeratorOtherRepair).ToString(), refrigeratorOtherRepairCount);//洗衣机维修


                // Same pattern for the AirInstall service type.
                Bralera.Core.ParamQuery airInstallQuery = ParamQuery.Instance().Select("count(*)")
                .From("sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id")
                .AndWhere("a.ServiceType", WOrkServiceType.AirInstall)
                .AndWhere("a.ReceivePoint", branchSite)
                .AndWhere("A.IsDistribution_CSM", "(A.IsDistribution_CSM!='1')", Cp.SQL)
                .AndWhere("a.Status", "(a.Status= '" + ((int)WOStatus.WaitDistribution).ToString() + " ')", Cp.SQL);

                if (!string.IsNullOrEmpty(keywords))
                {
                    airInstallQuery.AndWhere("", string.Format("  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", keywords), Cp.SQL);
                }

                // Count of matching AirInstall orders.
                int airInstallCount = sms_WorkOrderService.GetField<int>(airInstallQuery);

                dic.Add(((int)WOrkServiceType.AirInstall).ToString(), airInstallCount);//自来水安装


                sms_AlarmTaskService sms_AlarmTaskService = new sms_AlarmTaskService();
                // Alarm tasks are filtered by receive point and WaitDistribution status only.
                // Unlike the work-order queries, they have no IsDistribution_CSM condition.
                Bralera.Core.ParamQuery bjquery = ParamQuery.Instance().Select("count(*)")
                .From("sms_AlarmTask a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id ")
                .AndWhere("a.ReceivePoint", branchSite).AndWhere("a.Status", "(a.Status= '" + ((int)WOStatus.WaitDistribution).ToString() + "' )", Cp.SQL);

                if (!string.IsNullOrEmpty(keywords))
                {
                    // The keyword clause refers to the A, B and C aliases. This works here because
                    // the alarm-task query joins the same consumer and address tables under those
                    // aliases.
                    bjquery.AndWhere("", string.Format("  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", keywords), Cp.SQL);
                }
                int bjnum = sms_AlarmTaskService.GetField<int>(bjquery);
                // "998" is a fixed key for the alarm-task count, kept apart from the service-type
                // keys.
                dic.Add("998", bjnum);//报警联动订单量
                // This query has no ServiceType condition, so it counts matching work orders of
                // every service type, not just the five counted above.
                Bralera.Core.ParamQuery dc = ParamQuery.Instance().Select("count(*)")
                    .From("sms_WorkOrder a left join sms_Consumer b on a.consumerid=b.consumerid left join sms_ConsumerAddress c on a.consumeraddressid=c.id ")
                    .AndWhere("a.ReceivePoint", branchSite).AndWhere("A.IsDistribution_CSM", "(A.IsDistribution_CSM!='1')", Cp.SQL)
                    .AndWhere("a.Status", "(a.Status= '" + ((int)WOStatus.WaitDistribution).ToString() + "' )", Cp.SQL);
                if (!string.IsNullOrEmpty(keywords))
                {
                    dc.AndWhere("", string.Format("  (A.WorkOrderID like '%{0}%' or B.RVPerson like '%{0}%'  or B.Name like '%{0}%' or B.Mobile like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", keywords), Cp.SQL);
                }
                // Total number of pending work orders before alarm tasks are added.
                int zongdc = sms_WorkOrderService.GetField<int>(dc);

                // The grand total adds both sources. For example, 6 pending work orders plus 4
                // alarm tasks gives "999" = 10.
                dic.Add("999", zongdc + bjnum);//全部待处理


                // The dictionary is serialized to JSON and sent back as the success payload.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dic), "操作成功！", context);
            }
        }


        //重新派单
        protected void GetDistributeAgainWorkCount(SecureWorker user, System.Web.HttpContext context)
        {
            // When UseNetPort is "1", nothing is counted locally. The token and api request values
            // are forwarded as a query string to the MicroAPI handler at the InternatAddress base,
            // and the raw response is written back unchanged.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                var data = WebRequestHelper.GetData(string.Format("token={0}&api={1}", context.Request["token"], context.Request["api"]), GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(data);
            }
            else
            {
                string workerCode = user.WorkerCode;//工号

                sms_workerService bll = new sms_workerService();
                Dictionary<string, int> dic = new Dictionary<string, int>();
                // Reads IsStationLeader for the caller's worker code. Only a leader gets counts.
                bool isleader = bll.GetField<bool>(ParamQuery.Instance().Select("IsStationLeader").From("sms_worker ").AndWhere("WorkerCode", workerCode));

                // For a non-leader the dictionary stays empty, so an empty JSON object is returned
                // with the same success message.
                if (isleader)
                {
                    sms_WorkOrderService sms_WorkOrderService = new sms_WorkOrderService();

                    // Every query here counts rows that the caller dispatched (DispatchWorkerID
                    // equals the worker code), that are in WaitDistributeAgain status, and that
                    // already have a non-empty WorkerID assigned.
                    int airConditioningInstallationCount = sms_WorkOrderService.GetField<int>(ParamQuery.Instance().Select("count(*)").
                        From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerCode).AndWhere("ServiceType", WOrkServiceType.AirConditioningInstallation).AndWhere("WorkerID", "(WorkerID is not null and WorkerID<>'')", Cp.SQL).AndWhere("Status", "(Status= '" + ((int)WOStatus.WaitDistributeAgain).ToString() + "' )", Cp.SQL));
                    // Same key scheme as the first method, so a client can read both results the
                    // same way.
                    dic.Add(((int)WOrkServiceType.AirConditioningInstallation).ToString(), airConditioningInstallationCount);
                    int airConditioningOtherRepairCount = sms_WorkOrderService.GetField<int>(ParamQuery.Instance().Select("count(*)").
                        From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerCode).AndWhere("ServiceType", WOrkServiceType.AirConditioningOtherRepair).AndWhere("Status", "(Status= '" + ((int)WOStatus.WaitDistributeAgain).ToString() + "' )", Cp.SQL).AndWhere("WorkerID", "(WorkerID is not null and WorkerID<>'')", Cp.SQL));
                    dic.Add(((int)WOrkServiceType.AirConditioningOtherRepair).ToString(), airConditioningOtherRepairCount);
                    int refrigeratorInstallationCount = sms_WorkOrderService.GetField<int>(ParamQuery.Instance().Select("count(*)").
                        From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerCode).AndWhere("ServiceType", WOrkServiceType.RefrigeratorInstallation).AndWhere("Status", "(Status= '" + ((int)WOStatus.WaitDistributeAgain).ToString() + "' )", Cp.SQL).AndWhere("WorkerID", "(WorkerID is not null and WorkerID<>'')", Cp.SQL));

                    dic.Add(((int)WOrkServiceType.RefrigeratorInstallation).ToString(), refrigeratorInstallationCount);


                    int refrigeratorOtherRepairCount = sms_WorkOrderService.GetField<int>(ParamQuery.Instance().Select("count(*)").
                        From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerCode).AndWhere("ServiceType", WOrkServiceType.RefrigeratorOtherRepair).AndWhere("Status", "(Status= '" + ((int)WOStatus.WaitDistributeAgain).ToString() + "' )", Cp.SQL).AndWhere("WorkerID", "(WorkerID is not null and WorkerID<>'')", Cp.SQL));
                    dic.Add(((int)WOrkServiceType.RefrigeratorOtherRepair).ToString(), refrigeratorOtherRepairCount);
                    // Same filters for the AirInstall service type.
                    int airInstallCount = sms_WorkOrderService.GetField<int>(ParamQuery.Instance().Select("count(*)").
                        From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerCode).AndWhere("ServiceType", WOrkServiceType.AirInstall).AndWhere("Status", "(Status= '" + ((int)WOStatus.WaitDistributeAgain).ToString() + "' )", Cp.SQL).AndWhere("WorkerID", "(WorkerID is not null and WorkerID<>'')", Cp.SQL));
                    dic.Add(((int)WOrkServiceType.AirInstall).ToString(), airInstallCount);

                    sms_AlarmTaskService sms_AlarmTaskService = new sms_AlarmTaskService();
                    // Alarm tasks use the same dispatcher, status and assigned-worker filters,
                    // with no service type.
                    int bjnum = sms_AlarmTaskService.GetField<int>(ParamQuery.Instance().Select("count(*)").
                        From("sms_AlarmTask").AndWhere("DispatchWorkerID", workerCode).AndWhere("Status", "(Status= '" + ((int)WOStatus.WaitDistributeAgain).ToString() + "' )", Cp.SQL).AndWhere("WorkerID", "(WorkerID is not null and WorkerID<>'')", Cp.SQL));
                    dic.Add("998", bjnum);//报警联动订单量

                    // No ServiceType condition here, so orders of any type in WaitDistributeAgain
                    // dispatched by this worker are included.
                    int totalCount = sms_WorkOrderService.GetField<int>(ParamQuery.Instance().Select("count(*)").
                        From("sms_WorkOrder").AndWhere("DispatchWorkerID", workerCode).AndWhere("Status", "(Status= '" + ((int)WOStatus.WaitDistributeAgain).ToString() + "' )", Cp.SQL).AndWhere("WorkerID", "(WorkerID is not null and WorkerID<>'')", Cp.SQL));
                    // As in the first method, "999" adds the alarm-task count to the work-order
                    // total. For example, 3 orders plus 2 alarm tasks gives 5.
                    dic.Add("999", totalCount + bjnum);
                }

                // The reply is sent whether or not the caller is a leader, so the client always
                // receives a dictionary, possibly an empty one.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dic), "操作成功！", context);
            }
        }

    }
}
